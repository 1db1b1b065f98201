/*
 * Runs queued work on Revit's thread and performs a few Win32 window operations. Callers queue
 * actions with Enqueue, and the Idling handler hooked by RegisterEvents runs at most one action
 * per idle notification and records the UIApplication it receives. ExecuteWithExternalEvent queues
 * a wrapper. When that wrapper is reached on idle, it moves the action into
 * ExternalEventExecutor's static queue and calls ExternalEventsController.RaiseEvent, and
 * RevitExternalEventHandler.Execute empties that queue. The other members use user32 calls to
 * simulate a click on Revit's main window, search child windows by title and read window text, and
 * most of their failures are swallowed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using Valdanix.DrareVan.Services.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static Autodesk.Revit.UI.Result;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Point = System.Drawing.Point;
using Cursor = System.Windows.Forms.Cursor;
using WinFormsApplication = System.Windows.Forms.Application;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsTextBox = System.Windows.Forms.TextBox;
using WinFormsControl = System.Windows.Forms.Control;
using WinFormsButton = System.Windows.Forms.Button;
using WinFormsLabel = System.Windows.Forms.Label;
using WinFormsTreeView = System.Windows.Forms.TreeView;
using WinFormsDockStyle = System.Windows.Forms.DockStyle;
using Autodesk.Revit.ApplicationServices;

namespace Valdanix.DrareVan.UI.Controllers
{
    /// <summary>
    /// The constructor passes this instance to ExternalEventsController.Init; queued tasks run only
    /// after RegisterEvents has hooked Idling.
    /// </summary>
    public class RevitEventsController
    {
        private Autodesk.Revit.UI.UIApplication _uiApplication;
        private UIControlledApplication _uiControlledApp;
        /// <summary>
        /// Message number that GetWindowTitle passes to SendMessage.
        /// </summary>
        private const int WM_GETTEXT = 13;
        const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Copies a window's text into a buffer sized by the caller; GetWindowTitle passes a buffer
        /// of 1024 characters.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int GetWindowText(IntPtr hWnd, [Out][MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpString, int nMaxCount);

        [DllImport("User32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, Object lParam);
        //Find particular child windows for the specified parent window on the basis of window class name and window text, not like FindWindow function which finds the top-level windows.

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
        static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

        [System.Runtime.InteropServices.DllImport("User32.Dll")]
        public static extern Int32 GetClassName(Int32 hwnd, System.Text.StringBuilder lpClassName, Int32 nMaxCount);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int SetActiveWindow(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, UIntPtr dwExtraInfo);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ClientToScreen(IntPtr hWnd, ref Point lpPoint);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr GetFocus();

        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr SetFocus(IntPtr hwnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetTopWindow(IntPtr hWnd);

        /// <summary>
        /// Shared by the Idling handler and any thread that calls Enqueue; each access in this
        /// class locks the queue object itself.
        /// </summary>
        private Queue<Action> _tasks = new Queue<Action>();
        /// <summary>
        /// Created by the field initialiser, so it exists before the constructor body runs; this
        /// class raises it through RaiseSimplyEvent.
        /// </summary>
        Autodesk.Revit.UI.ExternalEvent exEvent = Autodesk.Revit.UI.ExternalEvent.Create(new RevitExternalEventHandler());
        public RevitEventsController(UIControlledApplication uiControlledApp)
        {
            UiControlledApp = uiControlledApp;
            ExternalEventsController.Init(this);
        }

        public UIApplication UiApp
        {
            get { return _uiApplication; }
            set { _uiApplication = value; }
        }

        public UIControlledApplication UiControlledApp
        {
            get { return _uiControlledApp; }
            set { _uiControlledApp = value; }
        }

        public Queue<Action> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }

        public void RegisterEvents(UIControlledApplication uiApp)
        {
            // Unregistering works with a new delegate instance, because delegates for the same
            // method on the same object compare equal.
            uiApp.Idling += new EventHandler<IdlingEventArgs>(application_Idling);
        }
        public void UnRegisterEvents(UIControlledApplication uiApp)
        {
            uiApp.Idling -= new EventHandler<IdlingEventArgs>(application_Idling);
        }
        internal void application_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs args)
        {
            // The sender of Idling is the UIApplication, so UiApp stays null until the first idle
            // event; GetActiveViewName reads it.
            UiApp = sender as Autodesk.Revit.UI.UIApplication;
            try
            {
                ProceedTasks();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:95953441-1dcf-4c5a-a70c-bbb145ee6fb3\nApplication Idling. Unexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Appends under the lock. The action runs later on Revit's thread during an idle event,
        /// one per event, in first-in first-out order.
        /// </summary>
        public void Enqueue(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }


        /// <summary>
        /// The task takes two hops. On the next idle turn the wrapper hands it to
        /// ExternalEventExecutor, which queues it and raises the external event, so the task runs
        /// inside the external event handler and not in the idle handler.
        /// </summary>
        public void ExecuteWithExternalEvent(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(() => { ExternalEventExecutor.EnqueueTask(task); });
            }
        }

        /// <summary>
        /// With runAll false, as the Idling handler calls it, each call runs one task, so three
        /// queued tasks need three idle events. Tasks run while the lock is held, so Enqueue calls
        /// on other threads wait until the current task returns. If a task throws, the exception is
        /// logged and the remaining tasks stay queued for later calls.
        /// </summary>
        private void ProceedTasks(bool runAll = false)
        {
            try
            {
                if (runAll)
                {
                    lock (_tasks)
                    {
                        while (_tasks.Count > 0)
                        {
                            var task = _tasks.Dequeue();
                            task();
                        }
                    }
                }
                else
                {
                    lock (_tasks)
                    {
                        if (_tasks.Count > 0)
                        {
                            var task = _tasks.Dequeue();
                            task();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:276df6e23c414ab58a53ca622afb766a\nUnexpected error occurred", ex);
            }
        }

        public Autodesk.Revit.UI.ExternalEvent ExEvent
        {
            get { return exEvent; }
            set { exEvent = value; }
        }

        /// <summary>
        /// Any exception from Raise is discarded, so callers get no sign that the request failed.
        /// </summary>
        public void RaiseSimplyEvent()
        {
            try
            {
                ExEvent.Raise();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Forces focus with a synthetic click at client point (500, 500) of Revit's main window,
        /// followed by SetActiveWindow; errors are ignored.
        /// </summary>
        public void GiveFocusToRevitWindow()
        {
            try
            {
                ClickOnPoint(ComponentManager.ApplicationWindow, new Point(500, 500));
                SetActiveWindow(ComponentManager.ApplicationWindow);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Value that GetActiveViewName returns when the Revit API can't supply a view.
        /// </summary>
        public static string CachedActiveViewName = "";
        private static string GetActiveViewnameFromProcess()
        {
            string viewName = "";
            try
            {
                // The non-greedy pattern takes the first bracketed text, so a title "Model -
                // [Level 1] - [x]" yields "Level 1". Match never returns null; when the title has
                // no brackets, the group value and the result are both empty.
                var rx = new Regex(@"\[(.*?)\]");
                var res = rx.Match(Process.GetCurrentProcess().MainWindowTitle);

                if (res != null)
                {
                    // Groups.Count - 1 is group 1, the text between the brackets, because the
                    // pattern has one capture group.
                    viewName = res.Groups[res.Groups.Count - 1].Value;
                }
            }
            catch
            {
            }

            return viewName;
        }

        private string GetActiveViewName()
        {
            try
            {
                // A null UiApp, no open document or no active view all throw here and fall through
                // to the cached name.
                return UiApp.ActiveUIDocument.ActiveView.Name;
            }
            catch
            {
            }
            return CachedActiveViewName;
        }

        /// <summary>
        /// Sends a click message on the given point to the given window.
        /// </summary>
        /// <param name="wndHandle">The handle of the window to send the message to.</param>
        /// <param name="clientPoint">The client-point (relative to the given window) to click on.</param>
        private static void ClickOnPoint(System.IntPtr wndHandle, Point clientPoint)
        {
            //translate the client point to a screen point
            Point previousCursorPosition = Cursor.Position;
            // The old cursor position is saved so it can be restored after the click. With the
            // client origin at screen (100, 50), the point (500, 500) becomes (600, 550).
            ClientToScreen(wndHandle, ref clientPoint);

            // mouse_event with zero dx and dy clicks at the current cursor, so the cursor must
            // move before the button events are sent.
            Cursor.Position = new Point(clientPoint.X, clientPoint.Y);

            try
            {
                // Do mouse down
                mouse_event(0x00000020, 0, 0, 0, System.UIntPtr.Zero);

                // Do mouse up
                mouse_event(0x00000040, 0, 0, 0, System.UIntPtr.Zero);
            }
            catch
            {
                // This fallback chooses between two pairs of button flags, depending on whether
                // Windows has the mouse buttons swapped.
                if (SystemInformation.MouseButtonsSwapped)
                {
                    mouse_event(0x00000008, 0, 0, 0, System.UIntPtr.Zero);
                    mouse_event(0x0010, 0, 0, 0, System.UIntPtr.Zero);

                }
                else
                {
                    // Do mouse down
                    mouse_event(0x00000002, 0, 0, 0, System.UIntPtr.Zero);

                    // Do mouse up
                    mouse_event(0x00000004, 0, 0, 0, System.UIntPtr.Zero);
                }
            }


            // Puts the cursor back where the user left it.
            Cursor.Position = previousCursorPosition;
        }

        /// <summary>
        /// Starts the search at the parent's first child.
        /// </summary>
        public static IntPtr FindChildWindow(IntPtr hwndParent, string lpszClass, string lpszTitle)
        {
            return FindChildWindow(hwndParent, IntPtr.Zero, lpszClass, lpszTitle);
        }
        /// <summary>
        /// Searches depth first. A direct FindWindowEx on the class and the exact title comes
        /// first. If that fails, each child of hwndParent after hwndChildAfter has its title
        /// checked for a case-sensitive substring match and is then searched recursively before the
        /// search moves to its next sibling. Returns IntPtr.Zero when nothing matches.
        /// </summary>
        public static IntPtr FindChildWindow(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszTitle)
        {
            IntPtr wnd = FindWindowEx(hwndParent, hwndChildAfter, lpszClass, lpszTitle);
            if (wnd == IntPtr.Zero)
            {
                IntPtr child_wnd = FindWindowEx(hwndParent, hwndChildAfter, null, null);
                while (child_wnd != IntPtr.Zero && wnd == IntPtr.Zero)
                {
                    try
                    {
                        // Only the title is compared in this walk, so a child of any class can
                        // match. A null lpszTitle makes Contains throw, and that child goes on to
                        // the recursive search.
                        if (GetWindowTitle(child_wnd).ToString().Contains(lpszTitle))
                        {
                            return child_wnd;
                        }
                    }
                    catch
                    {

                    }
                    // The recursion covers grandchildren; a non-zero result ends the while loop
                    // and is returned.
                    wnd = FindChildWindow(child_wnd, IntPtr.Zero, lpszClass, lpszTitle);
                    if (wnd == IntPtr.Zero)
                    {
                        child_wnd = FindWindowEx(hwndParent, child_wnd, null, null);
                    }

                }
            }

            return wnd;
        }

        /// <summary>
        /// Reads the text with GetWindowText into a buffer of 1024 characters, so longer titles are
        /// cut off.
        /// </summary>
        private static string GetWindowTitle(IntPtr hWn)
        {
            Object title = new Object();
            int wParam = 0;
            // variable to hold title of the window
            StringBuilder theWinTitle = new System.Text.StringBuilder(1024);
            // returns total character count in the window text
            SendMessage(hWn, WM_GETTEXT, wParam, title);
            // returns title of the window
            GetWindowText(hWn, theWinTitle, theWinTitle.Capacity);
            return theWinTitle.ToString();
        }
    }

    /// <summary>
    /// Static queue emptied by RevitExternalEventHandler; entries arrive through EnqueueTask, which
    /// the wrapper queued by ExecuteWithExternalEvent calls.
    /// </summary>
    public class ExternalEventExecutor
    {
        static Queue<Action> _tasks = new Queue<Action>();

        public static Queue<Action> Tasks
        {
            get { return _tasks; }
            set { _tasks = value; }
        }


        /// <summary>
        /// Each call raises the event once, but a single handler run empties every task queued by
        /// then. The queue lock is released before the event is raised.
        /// </summary>
        public static void EnqueueTask(Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
            ExternalEventsController.RaiseEvent();
        }

        /// <summary>
        /// Runs all pending tasks; called from the external event handler
        /// </summary>
        public static void ExecutePendingCommand()
        {
            try
            {
                // All queued tasks run under the lock in first-in first-out order. A failing task
                // is logged and its message is shown in a message box, and then the loop moves on
                // to the next task.
                lock (Tasks)
                {
                    if (Tasks.Count > 0)
                    {
                        while (Tasks.Count > 0)
                        {
                            var task = Tasks.Dequeue();
                            try
                            {
                                task();
                            }
                            catch (Exception ex)
                            {
                                LoggerInternal.WriteLine("ErrId:fb8a05683a6e430088a74c1de4ea25c2\nUnexpected error occurred", ex);
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:269b34ef2b5a4cc78b87359f6a14ed4e\nUnexpected error occurred", ex);
            }
        }
    }

    /// <summary>
    /// Revit calls Execute on its API thread after the ExternalEvent created in
    /// RevitEventsController is raised.
    /// </summary>
    public class RevitExternalEventHandler : Autodesk.Revit.UI.IExternalEventHandler
    {
        /// <summary>
        /// Handle the external event
        /// </summary>
        public void Execute(UIApplication uiApp)
        {
            try
            {
                ExternalEventExecutor.ExecutePendingCommand();
            }
            catch { }
        }

        /// <summary>
        /// Get the name
        /// </summary>
        public String GetName()
        {
            // Name that Revit reports for this handler.
            return "APIExternalEventHandler";
        }
    }
}
