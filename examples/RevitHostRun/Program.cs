// Example: does Revit's part around the IXSATO Dock add-in, through the Revit stand-in (stubs/RevitAPI,
// stubs/AdWindows): loads the add-in from its .addin manifest and calls OnStartup, runs the two ribbon
// commands (Hide/Show Dock, About), opens and closes a document with a few Idling ticks between, calls
// OnShutdown, and prints what the add-in registered and logged. Where a step reaches WPF, which does not
// run under Mono, it says so and goes on.
//   mono RevitHostRun.exe [WebServicesUrl]   (default http://127.0.0.1:1/, where nothing answers; the
//   licensing services address is set to the same, so the run calls no vendor host)
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using Autodesk.Windows;

namespace RevitHostRun
{
    public static class Program
    {
        private const string DockAssembly = "Valdanix.DrareVan.dll";

        [STAThread] // Revit's main thread is STA, which WPF and Windows Forms need
        public static int Main(string[] args)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var manifest = Path.Combine(folder, "Valdanix.DrareVan.addin");
            var webServicesUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:1/";
            SetWebServicesUrl(Path.Combine(folder, "Valdanix.DrareVan.Themes.dll.config"), webServicesUrl);
            Trace.Listeners.Add(new LogListener());
            bool wpf = WpfAvailable();
            Console.WriteLine("WebServicesUrl: " + webServicesUrl + "; WPF " + (wpf ? "available" : "not available here: the Dock pane, its window and the ribbon images cannot be built"));

            var revit = new UIControlledApplication();

            Step("Revit reads " + Path.GetFileName(manifest) + " and calls OnStartup", () =>
                Console.WriteLine("OnStartup: " + string.Join(", ", revit.LoadAddInManifest(manifest))));
            PrintRegistered(revit);
            if (!wpf)
                Console.WriteLine("(Without WPF, OnStartup stops at the Dock pane (MainWindow) and logs it; the ribbon, the toggle button,"
                    + " the installed tools' start and the document event handlers come after it and are not set up here.)");

            var buttons = revit.RibbonPanels.SelectMany(p => p.GetItems()).OfType<PushButton>().ToList();
            foreach (var className in new[] { "Valdanix.DrareVan.Commands.cDockVisibilityToggle", "Valdanix.DrareVan.Commands.cAbout" })
            {
                Step("ribbon command " + className, () =>
                {
                    string message = string.Empty;
                    var button = buttons.FirstOrDefault(b => b.ClassName == className);
                    if (button == null)
                        Console.WriteLine("(no ribbon button for it was registered; run as Revit would run it)");
                    var result = button != null
                        ? revit.Press(button, ref message)
                        : revit.RunCommand(Path.Combine(folder, DockAssembly), className, ref message);
                    Console.WriteLine("Execute: " + result);
                    ShowOpenForms();
                });
            }

            Step("document opened, 3 Idling ticks, document closed", () =>
            {
                revit.OpenDocument(Path.Combine(Path.GetTempPath(), "Example.rvt"));
                for (int i = 0; i < 3; i++)
                    revit.RaiseIdling();
                if (revit.DockablePanes.Any())
                    Console.WriteLine("Dock pane shown: " + revit.DockablePanes[0].IsShown());
                revit.CloseDocument();
            });

            Step("Revit closes and calls OnShutdown", () =>
                Console.WriteLine("OnShutdown: " + string.Join(", ", revit.Shutdown())));
            return 0;
        }

        private static void Step(string title, Action step)
        {
            Console.WriteLine();
            Console.WriteLine("== " + title);
            try
            {
                step();
            }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine("Step stopped: " + inner.GetType().Name + ": " + inner.Message
                    + (inner.Message.Contains("Presentation") ? " (WPF does not run here; going on)" : string.Empty));
            }
        }

        private static void PrintRegistered(UIControlledApplication revit)
        {
            Console.WriteLine("Registered dockable panes: " + string.Join(", ", revit.DockablePanes.Select(p => p.Title + " " + p.Id.Guid)));
            foreach (var tab in ComponentManager.Ribbon.Tabs)
                foreach (var panel in tab.Panels)
                    Console.WriteLine("Ribbon: " + tab.Title + " / " + panel.Source.Title + ": "
                        + string.Join(", ", panel.Source.Items.Select(i => i.Text + " (" + i.Name + ")")));
            if (!ComponentManager.Ribbon.Tabs.Any())
                Console.WriteLine("Ribbon: no tab");
        }

        private static void ShowOpenForms()
        {
            var forms = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList();
            foreach (var form in forms)
            {
                System.Windows.Forms.Application.DoEvents();
                Console.WriteLine("Window open: \"" + form.Text + "\"; closing it");
                form.Close();
            }
        }

        /// <summary>Prints what the add-in logs (LoggerInternal writes to Trace), without stack traces.</summary>
        private class LogListener : TraceListener
        {
            public override void Write(string message)
            {
                WriteLine(message);
            }

            public override void WriteLine(string message)
            {
                foreach (var line in (message ?? string.Empty).Split('\n'))
                    if (!line.TrimStart().StartsWith("at ") && !line.TrimStart().StartsWith("---") && line.Trim().Length > 0)
                        Console.WriteLine("  log| " + line.TrimEnd());
            }
        }

        private static void SetWebServicesUrl(string configFile, string url)
        {
            var config = XDocument.Load(configFile);
            foreach (var setting in config.Root.Element("appSettings").Elements("add")
                .Where(e => (string)e.Attribute("key") == "WebServicesUrl" || (string)e.Attribute("key") == "LicensingServicesUrl"))
                setting.SetAttributeValue("value", url);
            config.Save(configFile);
        }

        private static bool WpfAvailable()
        {
            try
            {
                Assembly.Load("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
