using Autodesk.Revit.UI;
using Prism.Events;
using Valdanix.AppApi.Models.Menu;
using Valdanix.DrareVan.Models;
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Valdanix.DrareVan.Services
{
    /// <summary>
    /// This class handles the reading of the dockable menu definition from the plugin DLL and maps it to the dock menu model.
    /// </summary>
    public class DockableMenuLoader
    {
        private IEventAggregator _eventAggregator;
        private UIApplication _uiApp;

        public DockableMenuLoader(IEventAggregator eventAggregator, UIApplication uiApp)
        {
            _eventAggregator = eventAggregator;
            _uiApp = uiApp;
        }

        /// <summary>
        /// Loads the dockable menu definition from the plugin DLL
        /// </summary>        
        /// <returns>
        /// Returns the dockable menu definition from the plugin DLL
        /// </returns>
        public DocableMenu LoadMenus(AppModel app)
        {
            if (_uiApp == null || app == null || app.ClassName == "")
            {
                return null;
            }

            if (app.Menu != null && app.Menu.MenuGroups != null && app.Menu.MenuGroups.Count > 0)
            {
                return app.Menu;
            }

            try
            {
                Type type = app.Assembly.GetType(app.ClassName);
                if (type == null)
                {
                    return null;
                }

                // Create an instance of the class which implements IDocableMenuCreator
                if (type.GetInterfaces().Any(i => i.Name == "IDocableMenuCreator"))
                {
                    object docMenuObj = Activator.CreateInstance(type);
                    MethodInfo docloadMethod = type.GetMethod("CreateDocableAplicationMenus");
                    object pluginDocableMenu = docloadMethod?.Invoke(docMenuObj, new object[] { _uiApp });
                    app.Menu = this.MapDocableMenu(pluginDocableMenu);
                    return app.Menu;
                }
            }
            catch (Exception ex)
            {
                Logger.LoggerInternal.WriteLine("ErrId:c3800e4d-71f2-4f77-9342-1880a0c11707\nUnexpected error occurred", ex);
            }

            return null;
        }

        private DocableMenu MapDocableMenu(object source)
        {
            if (source == null)
            {
                return null;
            }

            var target = new DocableMenu();
            var sourceMenuGroups = source.GetType().GetProperty("MenuGroups")?.GetValue(source) as IEnumerable;
            if (sourceMenuGroups == null)
            {
                return target;
            }

            foreach (var group in sourceMenuGroups)
            {
                var targetMenuGroup = new DocableMenuGroup();

                var def = group.GetType().GetProperty("Definition")?.GetValue(group);
                if (def != null)
                {
                    targetMenuGroup.Definition.Name = def.GetType().GetField("Name")?.GetValue(def) as string;
                    targetMenuGroup.Definition.Text = def.GetType().GetField("Text")?.GetValue(def) as string;
                }

                var sourceMenuItems = group.GetType().GetProperty("MenuItems")?.GetValue(group) as IEnumerable;
                if (sourceMenuItems != null)
                {
                    foreach (var item in sourceMenuItems)
                    {
                        var targetMenuItem = new DockableMenuItem
                        {
                            Name = item.GetType().GetField("Name")?.GetValue(item) as string,
                            Text = item.GetType().GetField("Text")?.GetValue(item) as string,
                            AssemblyPath = item.GetType().GetField("AssemblyPath")?.GetValue(item) as string,
                            ClassName = item.GetType().GetField("ClassName")?.GetValue(item) as string,
                            ToolTip = item.GetType().GetField("ToolTip")?.GetValue(item) as string,
                            LongDescription = item.GetType().GetField("LongDescription")?.GetValue(item) as string,
                            SmallImage = item.GetType().GetField("SmallImage")?.GetValue(item) as Bitmap,
                            LargeImage = item.GetType().GetField("LargeImage")?.GetValue(item) as Bitmap,
                            ToolTipImage = item.GetType().GetField("ToolTipImage")?.GetValue(item) as Bitmap,
                            Enabled = item.GetType().GetField("Enabled")?.GetValue(item) is bool enabled ? enabled : true
                        };
                        targetMenuGroup.MenuItems.Add(targetMenuItem);
                    }
                }

                target.MenuGroups.Add(targetMenuGroup);
            }

            return target;
        }
    }
}
