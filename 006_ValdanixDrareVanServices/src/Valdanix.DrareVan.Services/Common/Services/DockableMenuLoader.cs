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
            catch
            {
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
                    targetMenuGroup.Definition.Name = Member(def, "Name") as string;
                    targetMenuGroup.Definition.Text = Member(def, "Text") as string;
                }

                var sourceMenuItems = group.GetType().GetProperty("MenuItems")?.GetValue(group) as IEnumerable;
                if (sourceMenuItems != null)
                {
                    foreach (var item in sourceMenuItems)
                    {
                        var targetMenuItem = new DockableMenuItem
                        {
                            Name = Member(item, "Name") as string,
                            Text = Member(item, "Text") as string,
                            AssemblyPath = Member(item, "AssemblyPath") as string,
                            ClassName = Member(item, "ClassName") as string,
                            ToolTip = Member(item, "ToolTip") as string,
                            LongDescription = Member(item, "LongDescription") as string,
                            SmallImage = Member(item, "SmallImage") as Bitmap,
                            LargeImage = Member(item, "LargeImage") as Bitmap,
                            ToolTipImage = Member(item, "ToolTipImage") as Bitmap,
                            Enabled = Member(item, "Enabled") is bool enabled ? enabled : true
                        };
                        targetMenuGroup.MenuItems.Add(targetMenuItem);
                    }
                }

                target.MenuGroups.Add(targetMenuGroup);
            }

            return target;
        }

        /// <summary>
        /// A member of the tool's menu object: its property of that name, or its public field.
        /// </summary>
        private static object Member(object source, string name)
        {
            return source.GetType().GetProperty(name)?.GetValue(source) ?? source.GetType().GetField(name)?.GetValue(source);
        }
    }
}
