/*
 * Loads the news feed once, in the constructor, into NewsItems and tracks whether it holds items
 * the user has not seen. Seen items are those whose ids were stored through the injected
 * repository. CheckIfNewsAvailable compares the loaded feed with that stored list and sets
 * NewsAvailable, while SaveNewsFeedList overwrites the stored list with the current feed ids.
 * Calling SaveNewsFeedList and then CheckIfNewsAvailable on the same feed therefore clears the
 * flag.
 */
#region

using Valdanix.DockUtilities;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Logger;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Themes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Prism.Events;

#endregion

namespace Valdanix.DrareVan.UI.ViewModels
{
    public class NewsFeedViewModel : ModelBase, IViewModel
    {
        #region Public Constructors

        public NewsFeedViewModel(IEventAggregator eventAggregator,IRepository<NewsFeedIdProvider> newsFeedIdsProvider)
        {
            _eventAggregator = eventAggregator;
            _newsFeedIdsProvider = newsFeedIdsProvider;
            // Load runs before the commands are assigned and fetches over the network
            // synchronously when the server is reachable, so construction can wait on that
            // request.
            Load();
            CloseNewsfeedCommand = new RelayCommand(GoBackToAllApps);
            OpenNewsLinkCommand = new RelayCommand<string>(OpenNewsLink);
        }

        private void OpenNewsLink(string url)
        {
            // The URL comes from the command parameter and is passed to HttpLinkLauncher
            // unchanged.
            HttpLinkLauncher.OpenLink(url);
        }
        
        #endregion Public Constructors

        #region Public Properties

        public Dispatcher ParentDispatcher { get; set; }

        public ICommand CloseNewsfeedCommand { get; private set; }

        public ICommand OpenNewsLinkCommand { get; set; }

        public ObservableCollection<NewsfeedItemModel> NewsItems { get; private set; }

        public bool NewsAvailable
        {
            get
            {
                return _newsAvailable;
            }
            set
            {
                _newsAvailable = value;
                OnPropertyChanged("NewsAvailable");
            }
        }
        #endregion Public Properties

        #region Private Methods

        private void Load()
        {
            try
            {
                // A new empty collection is assigned first, so NewsItems is not null after Load
                // even when the server is unreachable or the fetch fails.
                NewsItems = new ObservableCollection<NewsfeedItemModel>();
                
                List<NewsfeedItemModel> newsfeedItems = null;
                string url = AppStoreSourceConstants.GetNewsfeedUrl();
                if (InternetConnectionService.ServerConnectionAvailable())
                {
                    // Without a server connection newsfeedItems stays null and the feed is left
                    // empty.
                    newsfeedItems = JsonDeserializer<List<NewsfeedItemModel>>.DeserializeJsonFromUrl(url);
                }

                if(newsfeedItems != null)
                {
                    foreach (NewsfeedItemModel n in newsfeedItems)
                    {
                        DateTime dt;
                        // Parsable dates are shortened to an abbreviated month and a two-digit
                        // day; unparsable ones keep their original text.
                        if(DateTime.TryParse(n.date, out dt))
                        {
                            n.date = dt.ToString("MMM dd");
                        }
                        NewsItems.Add(n);
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed; items added before the exception stay in
                // NewsItems.
                LoggerInternal.WriteLine("ErrId:77ab17f5333b452ca7393871ec40c513\nUnexpected error occurred\nNews load failure.", e);
            }
        }
        #endregion Private Methods

        public void CheckIfNewsAvailable()
        {
            NewsFeedIdProvider newsFeedIdsFromConfig = _newsFeedIdsProvider.Load();
            if(newsFeedIdsFromConfig != null)
            {
                List<string> ids = newsFeedIdsFromConfig.NewsfeedIds;
                // With an empty saved list or an empty feed, NewsAvailable is left unchanged
                // rather than reset.
                if (ids.Count > 0 && NewsItems.Count > 0)
                {
                    //If missing in saved config but exists in feed then it's new one meaning it's not seen.
                    if (NewsItems.Where(item => !ids.Any(id => id == item.id)).Any())
                    {
                        // For example, saved ids a and b with feed ids a, b and c set true; a feed
                        // of only a sets false, because saved ids missing from the feed do not
                        // count.
                        NewsAvailable = true;
                    }
                    else
                    {
                        NewsAvailable = false;
                    }
                }                
            }                
        }

        public void SaveNewsFeedList()
        {
            NewsFeedIdProvider newsFeedIdsFromConfig = _newsFeedIdsProvider.Load();
            if (newsFeedIdsFromConfig != null)
            {
                //Get currently loaded NewsFeed Ids.
                List<string> newsfeedIds = NewsItems.Select(i => i.id).ToList();

                //Clear older ids in config and put new ones.
                newsFeedIdsFromConfig.NewsfeedIds.Clear();
                // Afterwards every currently loaded id counts as seen, and ids no longer in the
                // feed are dropped from the store.
                newsFeedIdsFromConfig.NewsfeedIds.AddRange(newsfeedIds);

                //Save ids.
                _newsFeedIdsProvider.Save(newsFeedIdsFromConfig);
            }
        }

        private IEventAggregator _eventAggregator;
        private IRepository<NewsFeedIdProvider> _newsFeedIdsProvider;
        private bool _newsAvailable;

        private void GoBackToAllApps(object obj)
        {
            // Only publishes the event; the navigation itself is left to its subscribers.
            _eventAggregator.GetEvent<GoBackToAllAppsEvent>().Publish();
        }
    }
}
