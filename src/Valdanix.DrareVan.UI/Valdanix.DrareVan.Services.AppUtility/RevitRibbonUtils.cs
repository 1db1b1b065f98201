using Autodesk.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Services.AppUtility
{
    /// <summary>
    /// Looks up the tabs and panels of Revit's ribbon (AdWindows). Tab and panel names of a tool are stored
    /// joined by ";;;" once its toolbar was created (RevitToolbarController.SetCreatedToolbarInfo).
    /// </summary>
    public static class RevitRibbonUtils
    {
        #region Fields

        private const string Separator = ";;;";

        #endregion

        #region Methods

        /// <summary>
        /// Finds the ribbon panels of a tool: in the tabs named by <paramref name="tabNames"/> (every tab when empty),
        /// the panels whose id, name or title is one of <paramref name="panelNames"/> (or <paramref name="shortName"/> when none is given).
        /// </summary>
        public static List<Tuple<RibbonTab, List<RibbonPanel>>> Find(string tabNames, string panelNames, string shortName)
        {
            var result = new List<Tuple<RibbonTab, List<RibbonPanel>>>();
            var tabs = Split(tabNames);
            var panels = Split(panelNames);

            if (panels.Count == 0 && !string.IsNullOrWhiteSpace(shortName))
            {
                panels.Add(shortName);
            }

            if (ComponentManager.Ribbon == null || panels.Count == 0)
            {
                return result;
            }

            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
            {
                if (tabs.Count > 0 && !tabs.Any(t => IsNamed(t, tab.Id, tab.Name, tab.Title)))
                {
                    continue;
                }

                var foundPanels = tab.Panels.Where(p => p.Source != null && panels.Any(n => IsNamed(n, p.Source.Id, p.Source.Name, p.Source.Title))).ToList();

                if (foundPanels.Count > 0)
                {
                    result.Add(Tuple.Create(tab, foundPanels));
                }
            }

            return result;
        }

        /// <summary>Collects every ribbon tab with the ids of its panels.</summary>
        public static Dictionary<string, List<string>> CollectCurrentTabNamesAndPanelIds()
        {
            var result = new Dictionary<string, List<string>>();

            if (ComponentManager.Ribbon == null)
            {
                return result;
            }

            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
            {
                var tabName = tab.Id ?? tab.Title ?? tab.Name;

                if (string.IsNullOrEmpty(tabName))
                {
                    continue;
                }

                if (!result.ContainsKey(tabName))
                {
                    result.Add(tabName, new List<string>());
                }

                result[tabName].AddRange(tab.Panels.Where(p => p.Source != null).Select(p => p.Source.Id ?? p.Source.Title ?? p.Source.Name).Where(id => !string.IsNullOrEmpty(id)));
            }

            return result;
        }

        /// <summary>Collects the tabs with the panels that were added to the ribbon since <paramref name="previousScan"/>.</summary>
        public static Dictionary<string, List<string>> CollectDifferenceTabNamesAndPanelIds(Dictionary<string, List<string>> previousScan)
        {
            var result = new Dictionary<string, List<string>>();

            foreach (var tab in CollectCurrentTabNamesAndPanelIds())
            {
                List<string> previousPanels = null;
                previousScan?.TryGetValue(tab.Key, out previousPanels);

                var newPanels = tab.Value.Where(id => previousPanels == null || !previousPanels.Contains(id)).ToList();

                if (newPanels.Count > 0)
                {
                    result.Add(tab.Key, newPanels);
                }
            }

            return result;
        }

        private static List<string> Split(string names)
        {
            return (names ?? string.Empty).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
        }

        private static bool IsNamed(string name, params string[] candidates)
        {
            return candidates.Any(c => string.Equals(c, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
