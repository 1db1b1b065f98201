/*
 * Drives two screens, and DockCriticalUpdate selects between them. Built with a list of welcome
 * pages, it pages through all but the last entry and keeps the last as LastWelcomePage. It flags
 * IntroCompleted once the index passes the final page. Built with the dock update controller, it
 * shows the critical update message and offers skip, update or the main apps view. The
 * CurrentlyDisplayedData setter syncs the page index only in welcome mode.
 */
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Models.DTO;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.UI.Controllers;
using Prism.Events;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class WelcomeViewModel : ModelBase, IViewModel
    {
        #region Private Fields
        /// <summary>
        /// Position in WelcomeDataCollection; it equals Count while LastWelcomePage is shown.
        /// </summary>
        private int _currentDataIndex = 0;
        private DockUpdateController _dockUpdateController;
        private DockModel _latestDock;
        private IEventAggregator _eventAggregator;
        private string _currentlyDisplayedDataSource;
        private List<string> _welcomeData;
        private IRepository<DockLoadingSettings> _dockLoadingSettingsProvider;
        private bool _dockCriticalUpdate;
        private bool _introCompleted;
        private string _welcomeSource;
        #endregion
        #region Public Properties
        public Dispatcher ParentDispatcher { get; set; }

        public System.Windows.Input.ICommand ContinueCommand { get; private set; }
        public System.Windows.Input.ICommand GoToDockMainWindowCommand { get; private set; }
        public System.Windows.Input.ICommand SkipUpdateCommand { get; private set; }
        public System.Windows.Input.ICommand UpdateCommand { get; private set; }

        public ObservableCollection<string> WelcomeDataCollection { get; set; }
        
        /// <summary>
        /// Last element of the welcome data, kept out of WelcomeDataCollection and shown once
        /// paging passes the end.
        /// </summary>
        public string LastWelcomePage { get; set; }
        public bool DockCriticalUpdate
        {
            get { return _dockCriticalUpdate; }
            set 
            { 
                _dockCriticalUpdate = value;
                OnPropertyChanged("DockCriticalUpdate");
            }
        }
        public string WelcomeSource
        {
            get { return _welcomeSource; }
            set 
            { 
                _welcomeSource = value; 
                OnPropertyChanged("WelcomeSource");
            }
        }

        public string CurrentlyDisplayedData
        {
            get { return _currentlyDisplayedDataSource; }
            set
            {
                _currentlyDisplayedDataSource = value;
                // Skipped in critical update mode, where the constructor creates no
                // WelcomeDataCollection.
                if(!DockCriticalUpdate)
                {
                    SetCurrentIndex();
                }
                OnPropertyChanged(nameof(CurrentlyDisplayedData));
            }
        }

        public bool IntroCompleted
        {
            get { return _introCompleted; }
            set
            {
                _introCompleted = value;
                OnPropertyChanged(nameof(IntroCompleted));
            }
        }

        public int CurrentDataIndex
        {
            get { return _currentDataIndex; }
            set
            {
                _currentDataIndex = value;
                OnPropertyChanged(nameof(CurrentDataIndex));
            }
        }
        #endregion
        #region Constructors
        public WelcomeViewModel(List<string> welcomeData, IEventAggregator eventAggregator, IRepository<DockLoadingSettings> dockLoadingSettingsProvider)
        {
            WelcomeDataCollection = new ObservableCollection<string>();
            _eventAggregator = eventAggregator;
            _dockLoadingSettingsProvider = dockLoadingSettingsProvider;
            _welcomeData = welcomeData;
            _dockCriticalUpdate = false;
            LoadData();
            // LoadData writes the backing field directly, so no completion check runs during
            // construction.
            IntroCompleted = false;

            ContinueCommand = new RelayCommand(ContinueToNextPage);
            GoToDockMainWindowCommand = new RelayCommand(GoToDockMainWindow);
        }

        public WelcomeViewModel(DockUpdateController dockUpdateController, IEventAggregator eventAggregator)
        {
            _dockUpdateController = dockUpdateController;
            _latestDock = _dockUpdateController.LatestDock;
            // bool.Parse accepts only true or false text, ignoring case; anything else throws
            // FormatException during construction.
            _dockCriticalUpdate = bool.Parse(_latestDock.IsCriticalUpdate);
            _eventAggregator = eventAggregator;

            // Set to true whatever was parsed. It is set before CurrentlyDisplayedData is
            // assigned, so that setter skips SetCurrentIndex.
            _dockCriticalUpdate = true;
            CurrentlyDisplayedData = _dockUpdateController.LatestDock.CriticalUpdateMessage;

            SkipUpdateCommand = new RelayCommand(SkipDockUpdate);
            UpdateCommand = new RelayCommand(StartDockUpdate);
            GoToDockMainWindowCommand = new RelayCommand(GoToDockMainWindow);
        }
        #endregion

        #region Private methods
        private void SetCurrentIndex()
        {
            // IndexOf gives -1 for text not in the collection, such as LastWelcomePage, and the
            // index is then kept.
            int searchedForIndex = WelcomeDataCollection.IndexOf(_currentlyDisplayedDataSource);
            if (searchedForIndex != _currentDataIndex && searchedForIndex >= 0)
            {
                CurrentDataIndex = searchedForIndex;
            }
            
            // Example: four welcome strings give a three-page collection. Pressing Continue on
            // index 2 makes the index 3 and shows LastWelcomePage. IndexOf then returns -1 unless
            // that text repeats an earlier page, and 3 equals Count, so IntroCompleted turns true.
            if (CurrentDataIndex == WelcomeDataCollection.Count)
            {
                IntroCompleted = true;
            }
        }

        private void LoadData()
        {
            if(_welcomeData.Any())
            {
                // Stops one short so the last element is left for LastWelcomePage. A single-entry
                // list leaves the collection empty, LastWelcomePage unset and nothing displayed.
                for(int i = 0; i < _welcomeData.Count() - 1; i++)
                {
                    WelcomeDataCollection.Add(_welcomeData.ElementAt(i));
                }

                if(WelcomeDataCollection.Any())
                {
                    // Written to the backing field, bypassing the setter's index sync and change
                    // notification.
                    _currentlyDisplayedDataSource = WelcomeDataCollection[_currentDataIndex];
                    LastWelcomePage = _welcomeData.Last();
                }
            }
        }

        private void GoToDockMainWindow(object obj)
        {
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(AppsViewModel) });
            // Null-conditional because the dock-update constructor does not set this repository;
            // the loaded settings are not used here.
            _dockLoadingSettingsProvider?.Load();
        }

        private void SkipDockUpdate(object obj)
        {
            // The skip is recorded on the controller before the view switches to the apps list.
            _dockUpdateController.CriticalUpdateSkipped = true;
            _eventAggregator.GetEvent<OpenViewEvent>().Publish(new OpenViewEventArgs { ViewModelType = typeof(AppsViewModel) });
        }

        private void StartDockUpdate(object obj)
        {
            _eventAggregator.GetEvent<DownloadAndInstallDockUpdate>().Publish();
        }

        private void ContinueToNextPage(object obj)
        {
            // The index is raised first, so the branches below test the next page. Once the index
            // is past Count neither branch matches, so further presses only keep raising it.
            CurrentDataIndex++;

            if (_currentDataIndex < WelcomeDataCollection.Count)
            {
                CurrentlyDisplayedData = WelcomeDataCollection[_currentDataIndex];
            }

            if(_currentDataIndex == WelcomeDataCollection.Count)
            {
                CurrentlyDisplayedData = LastWelcomePage;
                return;
            }
        }
        #endregion
    }
}
