/*
 * Keeps a bound list of LicenseListItemModel in step with a DataGrid's selection. The list arrives
 * through the SelectedItems dependency property, which binds two-way by default, and the behaviour
 * edits it in place rather than replacing it. The behaviour subscribes to SelectionChanged when
 * attached and unsubscribes when detached; in between, each change adds newly selected rows to the
 * list and removes deselected ones.
 */
using Valdanix.DrareVan.Models;
using Valdanix.Microsoft.Xaml.Behaviors;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Valdanix.DrareVan.Activation
{
    public class DataGridSelectedLicenseListItemBehaviour : Behavior<DataGrid>
    {
        /// <summary>
        /// Registered under the name SelectedItems to match the CLR wrapper; the default is null,
        /// and while it stays null, selection changes are ignored.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
         DependencyProperty.Register(
           "SelectedItems",
           typeof(IList<LicenseListItemModel>),
           typeof(DataGridSelectedLicenseListItemBehaviour),
           new FrameworkPropertyMetadata(null)
           {
               BindsTwoWayByDefault = true
           });

        public IList<LicenseListItemModel> SelectedItems
        {
            get { return (IList<LicenseListItemModel>)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += this.OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribing stops the grid's selection changes from reaching this list once the
            // behaviour is detached.
            if (AssociatedObject != null)
                AssociatedObject.SelectionChanged -= this.OnSelectionChanged;
        }
        protected virtual void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An item is skipped if an entry with the same LicenseKey is already in the list; for
            // example, selecting a row with key K1 while a K1 entry is present leaves the list
            // unchanged. Every added item must be a LicenseListItemModel, or the foreach cast
            // throws.
            if (e.AddedItems != null && e.AddedItems.Count > 0 && SelectedItems != null)
            {
                foreach (LicenseListItemModel item in e.AddedItems)
                {                    
                    if (!SelectedItems.Any(a => a.LicenseKey == item.LicenseKey))
                    {
                        SelectedItems.Add(item);
                    }
                }
            }

            // Removal needs a non-null, non-empty list and uses IList.Remove, which matches by the
            // list's own equality for the item rather than by LicenseKey.
            if (e.RemovedItems != null && e.RemovedItems.Count > 0 && SelectedItems != null && SelectedItems.Count > 0)
            {
                foreach (LicenseListItemModel item in e.RemovedItems)
                {
                    SelectedItems.Remove(item);
                }
            }
        }
    }
}
