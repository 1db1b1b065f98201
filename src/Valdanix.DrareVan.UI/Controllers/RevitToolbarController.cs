/*
 * Adds, reveals and hides an app's Revit ribbon toolbar. It finds a type named "CreateMenu" in the
 * app's loaded assembly by reflection and picks a static "CreateRibbon" or "Create" method. If the
 * app's saved tab and panel names already match ribbon items, those items are shown again.
 * Otherwise the method is invoked, and a before/after snapshot of the ribbon tells which panel IDs
 * and tab names it added, which are stored on the AppModel. Ribbon work runs later through the
 * events controller's queue, except in the start-up variant, and the toolbar-created flag is then
 * saved through the registry controller.
 */
using Valdanix.MsiAppInstaller;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Constants = Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Services.AppUtility;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Autodesk.Windows;
using Valdanix.DockUtilities;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Valdanix.DrareVan.UI.Controllers
{
    /// <summary>
    /// Holds the collaborators passed in by the caller; the only state it keeps itself is the fixed
    /// list of command labels to hide, which is read and never changed.
    /// </summary>
    public class RevitToolbarController
    {
        /// <summary>
        /// Supplies the queue used to defer ribbon changes, and UiControlledApp, which is always
        /// the first argument passed to the reflected create methods.
        /// </summary>
        private RevitEventsController _eventsController;
        /// <summary>
        /// Saves the app's toolbar state through SetAppToolbarCreated after a toolbar is created or
        /// hidden.
        /// </summary>
        private RegistryController _registryController;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Hide matches these labels exactly against an item's Name or Text, and also as a
        /// case-insensitive suffix of its Id. Because "About" is in the list, any Id ending in
        /// "about" is hidden, for example "panel_showabout".
        /// </summary>
        private List<string> _commandsToHide = new List<string>() { "commandAbout", "cAbout", "About", "commandUpdate", "cUpdate", "Update Now!" };
        public RevitToolbarController(RevitEventsController eventsController, RegistryController registryController, IEventAggregator eventAggregator)
        {
            _eventsController = eventsController;
            _registryController = registryController;
            _eventAggregator = eventAggregator;
        }
        /// <summary>
        /// Works in two phases: reflection lookup runs right away on the calling thread, and the
        /// ribbon work runs when the queued action executes. The two MethodInfo locals carry the
        /// lookup result into that action.
        /// </summary>
        public void CreateToolbar(AppModel app)
        {
            MethodInfo createRibbonMethod = null;
            MethodInfo createMenuMethod = null;
            try
            {
                LoggerInternal.WriteLine($"InfoId:69b844ef-e094-4329-844b-0ef010ed7d64\n" +
                    $"CreateToolbar: Creating toolbar for {app.AppShortName}");

                // For SmartBrowserFree both methods stay null, so the queued action does nothing
                // and the app is not marked as created.
                if (app.AppShortName != Constants.AppShortName.SmartBrowserFree)
                {
                    if (app.Assembly == null)
                    {
                        // Loads the assembly only on first use; if it is still null afterwards,
                        // the else branch logs that it was not found.
                        app.LoadAssembly();
                    }

                    if (app.Assembly != null)
                    {
                        var createMenuType = ReflectionUtils.FindType(app.Assembly, "CreateMenu");

                        if (createMenuType != null)
                        {
                            // CreateRibbon is preferred, and Create is looked up only when
                            // CreateRibbon is absent, so at most one of the two locals is
                            // non-null. GetMethod by name throws AmbiguousMatchException when
                            // several overloads exist, and the outer catch logs it.
                            createRibbonMethod = createMenuType.GetMethod("CreateRibbon");

                            if (createRibbonMethod == null)
                            {
                                createMenuMethod = createMenuType.GetMethod("Create");
                            }
                            else
                            {
                                LoggerInternal.WriteLine($"InfoId:a3fcef91-c932-4286-88f1-496cb2eafbe9\n" +
                                    $"CreateToolbar: Create toolbar for {app.AppShortName} - create ribbon method not found.");
                            }

                            if (createRibbonMethod != null || createMenuMethod != null)
                            {
                                // Set as soon as a usable method is found, before the ribbon is
                                // actually built.
                                app.IsVisibleInRevitRibbon = true;
                            }
                        }
                        else
                        {
                            LoggerInternal.WriteLine($"InfoId:75162298-93e2-4479-9796-ebc9567481b8\n" +
                                $"CreateToolbar: Create toolbar for {app.AppShortName} - create menu type not found.");
                        }
                    }
                    else
                    {
                        LoggerInternal.WriteLine($"InfoId:ee58ab84-44bf-49cd-baa9-2763a85a7472" +
                            $"\nCreateToolbar: Create toolbar for -{app.AppShortName}\nassembly not found.");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here only logs; whichever method was already found before the
                // exception is still used by the queued action.
                LoggerInternal.WriteLine($"ErrId:f5abf5ff8f844198a5d266114e0e516f\nCreate toolbar for -{app.AppShortName} - failure.", ex);
            }

            // The action runs later, so CreateToolbar returns before the toolbar exists. It reads
            // app's tab and panel names at run time, not at enqueue time.
            _eventsController.Enqueue(() =>
            {
                if (createRibbonMethod != null || createMenuMethod != null)
                {
                    try
                    {
                        // Each result entry pairs a tab (Item1) with a list of its panels (Item2).
                        // A non-empty result means the toolbar exists from an earlier run, so it
                        // is only made visible again and the plugin's create method is not
                        // invoked.
                        var revitLibraryTabsWithPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                        if (revitLibraryTabsWithPanels != null && revitLibraryTabsWithPanels.Count > 0)
                        {
                            // Each pass of this loop acts on every entry in the list, not just the
                            // current one, so every pass has the same result.
                            foreach (var tab in revitLibraryTabsWithPanels)
                            {
                                revitLibraryTabsWithPanels.ForEach((x) => { x.Item1.IsVisible = true; });
                                revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { rp.IsVisible = true; }); });

                                // Switches the ribbon to the first matched tab so the user sees
                                // the app's toolbar.
                                ComponentManager.Ribbon.ActiveTab = revitLibraryTabsWithPanels.FirstOrDefault().Item1;

                                // Runs after the panels are made visible, so the about and update
                                // commands stay hidden even though their panels were just shown.
                                revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { HideAboutItem(rp); }); });
                            }
                        }
                        else
                        {
                            if (createRibbonMethod != null || createMenuMethod != null)
                            {
                                // Snapshot taken before invoking, so the later difference holds
                                // only the tabs and panels that the plugin added.
                                var tabNamesAndPanelIdsScan1 = RevitRibbonUtils.CollectCurrentTabNamesAndPanelIds();

                                if (createRibbonMethod != null)
                                {
                                    // Static call (null target) with four arguments:
                                    // UiControlledApp, tab name, Guid and name. If the parameter
                                    // list does not match, Invoke throws, and the general catch
                                    // below logs the error and shows it in a message box.
                                    createRibbonMethod.Invoke(null, new object[] { _eventsController.UiControlledApp, app.RevitToolbarTabName, app.Guid, app.Name });
                                }
                                else if (createMenuMethod != null)
                                {
                                    createMenuMethod.Invoke(null, new object[] { _eventsController.UiControlledApp });
                                }


                                // If the first snapshot is empty, no difference is computed and
                                // the app's tab and panel names are left unchanged.
                                if (tabNamesAndPanelIdsScan1 != null && tabNamesAndPanelIdsScan1.Count > 0)
                                {
                                    // The result maps tab names to collections of panel IDs; only
                                    // entries that differ from the first snapshot are expected
                                    // here.
                                    var tabNamesAndPanelIdsScan2 = RevitRibbonUtils.CollectDifferenceTabNamesAndPanelIds(tabNamesAndPanelIdsScan1);

                                    if (tabNamesAndPanelIdsScan2 != null && tabNamesAndPanelIdsScan2.Count > 0)
                                    {
                                        // Merges panel IDs across tabs, dropping repeats and
                                        // keeping first-seen order. For example, TabA:[p1,p2] and
                                        // TabB:[p2,p3] give p1,p2,p3.
                                        var panelsIds = new List<string>();

                                        foreach (var keyValue in tabNamesAndPanelIdsScan2)
                                        {
                                            foreach (var panelId in keyValue.Value)
                                            {
                                                if (!panelsIds.Any(x => x == panelId))
                                                {
                                                    panelsIds.Add(panelId);
                                                }
                                            }
                                        }

                                        if (panelsIds != null && panelsIds.Count > 0)
                                        {
                                            List<string> panelAndTabNames = new List<string>();

                                            // Packs positional entries joined by ";;;": index 0
                                            // holds the panel IDs ("p1;;;p2;;;p3") and indexes 1
                                            // and 2 hold the tab names ("TabA;;;TabB").
                                            // SetCreatedToolbarInfo reads them by position.
                                            panelAndTabNames.Add(string.Join(";;;", panelsIds.ToArray()));
                                            panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));
                                            panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));

                                            // The list always has three entries at this point, so
                                            // this check always passes.
                                            if (!CollectionUtils.IsNullOrEmptyIList(panelAndTabNames))
                                            {
                                                SetCreatedToolbarInfo(panelAndTabNames, app);
                                            }
                                        }
                                    }
                                }
                            }

                            // Looks up the toolbar again using the ";;;"-joined names just stored.
                            // If nothing was recorded, it uses the names the app already had.
                            revitLibraryTabsWithPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                            if (revitLibraryTabsWithPanels != null && revitLibraryTabsWithPanels.Count > 0)
                            {
                                ComponentManager.Ribbon.ActiveTab = revitLibraryTabsWithPanels.FirstOrDefault().Item1;

                                // Hides about and update commands in the newly created panels.
                                revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { HideAboutItem(rp); }); });
                            }
                        }
                    }
                    catch (TargetInvocationException ex)
                    {
                        LoggerInternal.WriteLine($"ErrId:5ab312f9c1b1483f8108186fe37d5acf\nUnexpected error occurred", ex);
                    }
                    catch (Exception ex)
                    {
                        LoggerInternal.WriteLine($"ErrId:83d8fbccbd7e42cd90a22ac31526dfc5\nUnexpected error occurred", ex);
                        MessageBox.Show(ex.Message);
                    }

                    // Runs after both catch blocks, so the app is marked created and saved even
                    // when the invocation threw.
                    app.CreateRevitToolbar = true;
                    _registryController.SetAppToolbarCreated(app);
                }
            });
        }
        /// <summary>
        /// Same discovery and queued ribbon work as CreateToolbar, but it never changes the active
        /// tab and never re-finds the toolbar after creating it. It returns a diagnostic string,
        /// such as " - Name Guid" followed by the markers appended below.
        /// </summary>
        public string CreateToolbarWithoutActivatingTab(AppModel app)
        {
            var res = string.Empty;
            MethodInfo createRibbonMethod = null;
            MethodInfo createMenuMethod = null;
            try
            {
                // The string starts with name and Guid; each branch below appends a marker
                // describing how discovery ended.
                res += " - " + app.Name + " " + app.Guid;

                if (app.AppShortName != Constants.AppShortName.SmartBrowserFree)
                {
                    if (app.Assembly == null)
                    {
                        app.LoadAssembly();
                    }

                    if (app.Assembly != null)
                    {
                        var createMenuType = ReflectionUtils.FindType(app.Assembly, "CreateMenu");

                        if (createMenuType != null)
                        {
                            createRibbonMethod = createMenuType.GetMethod("CreateRibbon");

                            if (createRibbonMethod == null)
                            {
                                createMenuMethod = createMenuType.GetMethod("Create");
                            }
                            else
                            {
                                res += "  <--- create ribbon method not found.-->";
                            }

                            if (createRibbonMethod != null || createMenuMethod != null)
                            {
                                app.IsVisibleInRevitRibbon = true;
                            }
                        }
                        else
                        {
                            res += "  <--- create menu type not found.-->";
                        }

                    }
                    else
                    {
                        res += "   <--- create assembly not found.-->";
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:db2cb28a96624e7b882b966dfd7ce86d\nCreateToolbarWithoutActivatingTab: Create toolbar for -{app}, failure.", ex);
            }

            // Enqueue is wrapped in its own try, so a failure to queue is logged and the
            // diagnostic string is still returned.
            try
            {
                // The queued work runs after this method returns, so the returned string reflects
                // only the reflection lookup, not ribbon creation.
                _eventsController.Enqueue(() =>
                {
                    if (createRibbonMethod != null || createMenuMethod != null)
                    {
                        try
                        {
                            // If the saved names already match ribbon items, the tab and its
                            // panels are shown again and the active tab is left unchanged.
                            var revitLibraryTabsWithPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                            if (revitLibraryTabsWithPanels != null && revitLibraryTabsWithPanels.Count > 0)
                            {
                                foreach (var tab in revitLibraryTabsWithPanels)
                                {
                                    revitLibraryTabsWithPanels.ForEach((x) => { x.Item1.IsVisible = true; });
                                    revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { rp.IsVisible = true; }); });

                                    revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { HideAboutItem(rp); }); });
                                }
                            }
                            else if (createRibbonMethod != null || createMenuMethod != null)
                            {
                                // Snapshot taken before the plugin adds its items; the difference
                                // afterwards gives the new panel IDs and tab names.
                                var tabNamesAndPanelIdsScan1 = RevitRibbonUtils.CollectCurrentTabNamesAndPanelIds();

                                if (createRibbonMethod != null)
                                {
                                    createRibbonMethod.Invoke(null, new object[] { _eventsController.UiControlledApp, app.RevitToolbarTabName, app.Guid, app.Name });
                                }
                                else if (createMenuMethod != null)
                                {
                                    createMenuMethod.Invoke(null, new object[] { _eventsController.UiControlledApp });
                                }

                                if (tabNamesAndPanelIdsScan1 != null && tabNamesAndPanelIdsScan1.Count > 0)
                                {
                                    var tabNamesAndPanelIdsScan2 = RevitRibbonUtils.CollectDifferenceTabNamesAndPanelIds(tabNamesAndPanelIdsScan1);

                                    if (tabNamesAndPanelIdsScan2 != null && tabNamesAndPanelIdsScan2.Count > 0)
                                    {
                                        var panelsIds = new List<string>();

                                        foreach (var keyValue in tabNamesAndPanelIdsScan2)
                                        {
                                            foreach (var panelId in keyValue.Value)
                                            {
                                                if (!panelsIds.Any(x => x == panelId))
                                                {
                                                    panelsIds.Add(panelId);
                                                }
                                            }
                                        }

                                        if (panelsIds != null && panelsIds.Count > 0)
                                        {
                                            List<string> panelAndTabNames = new List<string>();

                                            // Same positional packing as in CreateToolbar: panel
                                            // IDs at index 0 and joined tab names at indexes 1 and
                                            // 2.
                                            panelAndTabNames.Add(string.Join(";;;", panelsIds.ToArray()));
                                            panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));
                                            panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));

                                            if (!CollectionUtils.IsNullOrEmptyIList(panelAndTabNames))
                                            {
                                                SetCreatedToolbarInfo(panelAndTabNames, app);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (TargetInvocationException ex)
                        {
                            LoggerInternal.WriteLine($"ErrId:9c1054812e3440ee877e0d2d282306c3\nUnexpected error occurred", ex);
                        }
                        catch (Exception ex)
                        {
                            LoggerInternal.WriteLine($"ErrId:7af63d2352d44801a59ecf177904c16f\nUnexpected error occurred", ex);
                            MessageBox.Show(ex.Message);
                        }

                        // Runs after the catch blocks, so the created flag is saved whether or not
                        // the invocation succeeded.
                        app.CreateRevitToolbar = true;
                        _registryController.SetAppToolbarCreated(app);
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:6061df5aae244dadb0708e40d9112b85\nUnexpected error occurred", ex);
            }

            return res;

        }
        /// <summary>
        /// Start-up variant: does the ribbon work immediately on the calling thread instead of
        /// queueing it, so the ribbon is changed before this method returns.
        /// </summary>
        public string CreateToolbarWithoutActivatingTabOnStartUp(AppModel app)
        {
            var res = string.Empty;
            MethodInfo createRibbonMethod = null;
            MethodInfo createMenuMethod = null;
            try
            {
                res += " - " + app.Name + " " + app.Guid;

                if (app.AppShortName != Constants.AppShortName.SmartBrowserFree)
                {
                    if (app.Assembly == null)
                    {
                        app.LoadAssembly();
                    }

                    if (app.Assembly != null)
                    {
                        var createMenuType = ReflectionUtils.FindType(app.Assembly, "CreateMenu");

                        if (createMenuType != null)
                        {
                            createRibbonMethod = createMenuType.GetMethod("CreateRibbon");

                            if (createRibbonMethod == null)
                            {
                                createMenuMethod = createMenuType.GetMethod("Create");
                            }
                            else
                            {
                                res += " <--create ribbon method not found.-->";
                            }

                            if (createRibbonMethod != null || createMenuMethod != null)
                            {
                                app.IsVisibleInRevitRibbon = true;
                            }
                        }
                        else
                        {
                            res += " <--create menu type not found.-->";
                        }

                    }
                    else
                    {
                        res += " <--assembly not found.-->";
                    }
                }
            }
            catch (ReflectionTypeLoadException)
            {
                LoggerInternal.WriteLine($"ErrId:707a9dfd-75d7-427b-b2e5-b531a302a1d9" +
                                $"\nCreateToolbarWithoutActivatingTab: " +
                                $"Create toolbar for -{app.Name} {app.Guid}, failure. Unable to load the requested type.");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:f731906c7cc44a968704e6a762d036d0\nCreateToolbarWithoutActivatingTab: Create toolbar for -{app}, failure.", ex);
            }

            // Runs only when discovery found a method; SmartBrowserFree and failed lookups return
            // just the diagnostic string.
            if (createRibbonMethod != null || createMenuMethod != null)
            {
                try
                {
                    var revitLibraryTabsWithPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                    if (revitLibraryTabsWithPanels != null && revitLibraryTabsWithPanels.Count > 0)
                    {
                        foreach (var tab in revitLibraryTabsWithPanels)
                        {
                            revitLibraryTabsWithPanels.ForEach((x) => { x.Item1.IsVisible = true; });
                            revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { rp.IsVisible = true; }); });

                            revitLibraryTabsWithPanels.ForEach((x) => { x.Item2.ForEach((rp) => { HideAboutItem(rp); }); });
                        }
                    }
                    else if (createRibbonMethod != null || createMenuMethod != null)
                    {
                        var tabNamesAndPanelIdsScan1 = RevitRibbonUtils.CollectCurrentTabNamesAndPanelIds();

                        if (createRibbonMethod != null)
                        {
                            // Same static four-argument call as the queued variants, made here on
                            // the caller's thread.
                            createRibbonMethod.Invoke(null, new object[] { _eventsController.UiControlledApp, app.RevitToolbarTabName, app.Guid, app.Name });
                        }
                        else if (createMenuMethod != null)
                        {
                            createMenuMethod.Invoke(null, new object[] { _eventsController.UiControlledApp });
                        }

                        if (tabNamesAndPanelIdsScan1 != null && tabNamesAndPanelIdsScan1.Count > 0)
                        {
                            var tabNamesAndPanelIdsScan2 = RevitRibbonUtils.CollectDifferenceTabNamesAndPanelIds(tabNamesAndPanelIdsScan1);

                            if (tabNamesAndPanelIdsScan2 != null && tabNamesAndPanelIdsScan2.Count > 0)
                            {
                                var panelsIds = new List<string>();

                                foreach (var keyValue in tabNamesAndPanelIdsScan2)
                                {
                                    foreach (var panelId in keyValue.Value)
                                    {
                                        if (!panelsIds.Any(x => x == panelId))
                                        {
                                            panelsIds.Add(panelId);
                                        }
                                    }
                                }

                                if (panelsIds != null && panelsIds.Count > 0)
                                {
                                    List<string> panelAndTabNames = new List<string>();

                                    panelAndTabNames.Add(string.Join(";;;", panelsIds.ToArray()));
                                    panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));
                                    panelAndTabNames.Add(string.Join(";;;", tabNamesAndPanelIdsScan2.Keys.ToArray()));

                                    if (!CollectionUtils.IsNullOrEmptyIList(panelAndTabNames))
                                    {
                                        SetCreatedToolbarInfo(panelAndTabNames, app);
                                    }
                                }
                            }
                        }
                    }
                    // Inside the try, so unlike the queued variants the created flag is set and
                    // saved only when no exception occurred.
                    app.CreateRevitToolbar = true;
                    _registryController.SetAppToolbarCreated(app);
                }
                catch (TargetInvocationException ex)
                {
                    LoggerInternal.WriteLine($"ErrId:bf20b7fbd22547ac80f33a5db6bff1ce\nUnexpected error occurred", ex);
                }
                catch (Exception ex)
                {
                    LoggerInternal.WriteLine($"ErrId:a86e2101c3184c489afbab1b20ab191f\nUnexpected error occurred", ex);
                    // Non-reflection failures during start-up are also shown to the user in a
                    // message box.
                    MessageBox.Show(ex.Message);
                }
            }

            return res;
        }
        /// <summary>
        /// Toggles the toolbar: if it is fully visible it is hidden, otherwise it is created or
        /// shown again. SmartBrowserFree is ignored.
        /// </summary>
        public void CreateOrHideToolbar(AppModel app)
        {
            try
            {
                if (app.AppShortName == Constants.AppShortName.SmartBrowserFree)
                {
                    return;
                }

                // IsRibbonVisible also returns false when nothing matches the saved names, so a
                // missing toolbar leads to creation.
                if (IsRibbonVisible(app))
                {
                    HideToolbar(app);
                }
                else
                {
                    CreateToolbar(app);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:47d5993003564e8aaa5901086aea5513\nUnexpected error occurred", ex);
            }
        }
        /// <summary>
        /// Acts only when every matched panel is visible; otherwise it changes nothing and saves
        /// nothing.
        /// </summary>
        public void HideToolbar(AppModel app)
        {
            try
            {
                if (IsRibbonVisible(app))
                {
                    var revitLibraryPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                    if (revitLibraryPanels != null && revitLibraryPanels.Count > 0)
                    {
                        foreach (var tab in revitLibraryPanels)
                        {
                            // Hides only the app's panels. The tab is hidden only if none of its
                            // panels remain visible, so a tab shared with other visible panels
                            // stays shown. For example, in a tab with three panels where the app
                            // owns one, the tab stays visible.
                            tab.Item2.ForEach((p) => { p.IsVisible = false; });

                            if (tab.Item1.Panels.Count(x => x.IsVisible) == 0)
                            {
                                tab.Item1.IsVisible = false;
                            }
                        }
                    }

                    // Clears both flags and saves them whenever the visibility check passed, even
                    // if the second lookup found nothing to hide.
                    app.CreateRevitToolbar = false;
                    app.IsVisibleInRevitRibbon = false;
                    _registryController.SetAppToolbarCreated(app);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:0498c3c6fe1e4096a80fb071c3ca11da\nUnexpected error occurred", ex);
            }
        }
        /// <summary>
        /// True only when the lookup returns at least one entry and every panel of every entry is
        /// visible. Tab visibility is not checked, and an entry with no panels counts as visible.
        /// Any exception gives false.
        /// </summary>
        private bool IsRibbonVisible(AppModel app)
        {
            var res = false;
            try
            {
                var revitLibraryPanels = RevitRibbonUtils.Find(app.RevitToolbarTabName, app.RevitToolbarPanelName, app.AppShortName);
                if (revitLibraryPanels != null && revitLibraryPanels.Count > 0)
                {
                    res = revitLibraryPanels.All(x => x.Item2.All(p => p.IsVisible));
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:5afce80310b14fd388a8d898d431fca2\nUnexpected error occurred", ex);
            }

            return res;
        }
        /// <summary>
        /// Stores the packed ";;;" strings on the app: index 0 becomes the panel name, so it holds
        /// the joined panel IDs, and index 1 becomes the tab name. Callers in this class always
        /// pass three entries; a shorter list throws inside the try and the exception is logged.
        /// </summary>
        private void SetCreatedToolbarInfo(List<string> panelAndTabNames, AppModel app)
        {
            try
            {
                if (panelAndTabNames != null && panelAndTabNames.Count > 0)
                {
                    app.RevitToolbarPanelName = panelAndTabNames[0];
                    app.RevitToolbarTabName = panelAndTabNames[1];

                    // Index 2 is used only when index 1 is null, empty or whitespace.
                    if (string.IsNullOrWhiteSpace(app.RevitToolbarTabName))
                    {
                        app.RevitToolbarTabName = panelAndTabNames[2];
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine($"ErrId:0d420c43ddfc4382b9fcae9e5b3d8635\nUnexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Hides matching commands in the panel's Source items. Every exception is swallowed, so
        /// hiding never interrupts creating or showing a toolbar.
        /// </summary>
        private void HideAboutItem(RibbonPanel rp)
        {
            try
            {
                if (rp != null)
                {
                    var p = rp.Source;
                    if (p != null)
                    {
                        Hide(p.Items);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Walks items recursively, hiding any item whose Name or Text is in the list, or whose Id
        /// ends with a listed label.
        /// </summary>
        private void Hide(RibbonItemCollection items)
        {
            foreach (var ri in items)
            {
                if (_commandsToHide.Contains(ri.Name) || _commandsToHide.Contains(ri.Text))
                {
                    ri.IsVisible = false;
                }

                // The Id suffix test runs only on items still visible, skipping items hidden by
                // the exact match or hidden before. ToLower on both sides makes "X_commandabout"
                // match "commandAbout".
                if (ri.IsVisible)
                {
                    if (!string.IsNullOrWhiteSpace(ri.Id))
                    {
                        if (_commandsToHide.Any(x => ri.Id.ToLower().EndsWith(x.ToLower())))
                        {
                            ri.IsVisible = false;
                        }
                    }
                }

                // Descends into list buttons and row panels whether or not the container itself
                // was hidden; other container types are not searched.
                if (ri is RibbonListButton listButton)
                {
                    Hide(listButton.Items);
                }
                else if (ri is RibbonRowPanel rowPanel)
                {
                    Hide(rowPanel.Items);
                }
            }
        }
    }

}
