using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using Prism.Events;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.UI.ViewModels;
using Valdanix.MsiAppInstaller.Models;

namespace Valdanix.DrareVan.UI.Views
{
    /// <summary>
    /// The Dock's pane in Revit: shows the current page of <see cref="MainViewModel"/> and its modal dialogs.
    /// </summary>
    public partial class MainWindow : UserControl, IDockablePaneProvider
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;

        #endregion

        #region Constructors

        public MainWindow(MainViewModel mainViewModel, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            InitializeComponent();
            mainViewModel.ParentDispatcher = Dispatcher;
            DataContext = mainViewModel;
            Loaded += MainWindow_Loaded;
        }

        #endregion

        #region Methods

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            // the Dock option "show the Dock when Revit starts" and the pane's state saved at the last shutdown
            data.VisibleByDefault = SettingsModel.RunDockOnRevitStartup && DockStartupSettings.ConstructRepository().Load().ShowDockOnStartup;
        }

        /// <summary>
        /// The Dock's whole load starts here, once: the pane is loaded again each time Revit shows it.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= MainWindow_Loaded;
            try
            {
                _eventAggregator.GetEvent<StartupWindowLoadedEvent>().Publish();
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:57cd3e44707b42f4a435c621b36765d4" + "\nUnexpected error occurred", ex);
            }
        }

        #endregion
    }
}
