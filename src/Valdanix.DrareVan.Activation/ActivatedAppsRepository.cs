/*
 * Holds the current view of the machine's licenses and maps them onto apps. ReadLicenses fills the
 * valid, all, ended and network license lists. It then calls LoadStandaloneKeysProductInformation,
 * which loads persisted key information and, when the server is reachable, fetches maintenance
 * data, persists it, stamps maintenance dates on subscription licenses and publishes a
 * reactivation request for each key the server flags. LoadAppActivationStatus and the lookup
 * methods read the Licenses list, so they see data only after ReadLicenses has run. A
 * ReloadActivatedAppsEvent triggers the whole read again and publishes list and app reload events
 * so views refresh.
 */
using Ac.Licensing.Models;
using Valdanix.MsiAppInstaller.Models;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.Services.LicenseKeyInfoPersistance;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Repositories;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.DrareVan.Services.WebServices;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valdanix.DrareVan.Activation
{
    public class ActivatedAppsRepository
    {
        /// <summary>
        /// Licenses the licensing agent reports as valid, minus locally deactivated keys, with
        /// LicenseLifeCycle derived from tags; the public lookups here search this list.
        /// </summary>
        List<ILicenseItem> _licenses;
        /// <summary>
        /// Every license the agent knows of, unfiltered, with the same lifecycle derivation
        /// applied.
        /// </summary>
        List<ILicenseItem> _allLicenses;
        /// <summary>
        /// Licenses the agent reports as due for renewal, each marked Ended.
        /// </summary>
        List<ILicenseItem> _endedLicenses;
        /// <summary>
        /// One inner list of feature names per network license entry; empty when network licences
        /// are disabled or cannot be read.
        /// </summary>
        List<List<String>> _networkLicenses;

        IEventAggregator _eventAggregator;
        /// <summary>
        /// Key information last loaded from the local store, replaced by server data when the
        /// server returns a non-empty result.
        /// </summary>
        LicensesKeysInfo _linensesInformation;
        IRepository<LicensesKeysInfo> _localLicenseInfoRepository;

        public List<ILicenseItem> Licenses { 
            get { return _licenses; } 
            private set { _licenses = value; }
        }

        public List<ILicenseItem> AllLicenses
        {
            get { return _allLicenses; }
            private set { _allLicenses = value; }
        } 

        public LicensesKeysInfo LinensesInformation 
        { 
            get { return _linensesInformation; }
            set { _linensesInformation = value; }
        }


        public List<ILicenseItem> EndedLicenses
        {
            get { return _endedLicenses; }
            private set { _endedLicenses = value; }
        }

        public List<List<String>> NetworkLicenses
        {
            get { return _networkLicenses; }
            private set { _networkLicenses = value; }
        }

        Dictionary<String, DateTime> maintenanceDates = new Dictionary<string, DateTime>();


        /// <summary>
        /// Subscribes Reload to ReloadActivatedAppsEvent, so publishing that event rereads every
        /// list; the local key-info repository is built once here and reused for every load and
        /// save.
        /// </summary>
        public ActivatedAppsRepository(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<ReloadActivatedAppsEvent>().Subscribe(Reload);

            _localLicenseInfoRepository = LicensesKeysInfo.ConstructRepository();
        }

        /// <summary>
        /// Exact, case-sensitive match on the activation key; a null, empty or whitespace key, no
        /// match, or an error all give null.
        /// </summary>
        public ILicenseItem GetLicenceByActivationKey(String activationKey)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(activationKey))
                {
                    return Licenses.Find(x => x.ActivationKey == activationKey);
                }
            }
            catch(Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:03b2603cb164437f9d60254b1d468dc6\n" + "Unexpected error occurred", ex);
            }
            return null;
        }

        /// <summary>
        /// Order matters: Licenses must be filled before LoadStandaloneKeysProductInformation,
        /// which reads it to build the server request and to stamp maintenance dates, and before
        /// ReloadLicenseListEvent so listeners see the new list. An exception stops the remaining
        /// steps and is logged, leaving the later lists with their previous values.
        /// </summary>
        public void ReadLicenses()
        {
            try
            {
                LoggerInternal.WriteLine("InfoId:4bec5542-bdf4-4c39-a912-4b7ff653aef2\nExtracting standalone licenses");

                var deactivatedLicenses = DeactivationUtils.GetDeactivatedLicensesKeys();

                Licenses = LicenseRepository.RetrieveValidLicenses(deactivatedLicenses).ToList();
                AllLicenses = LicenseRepository.RetrieveAllLicenses().ToList();
                LoadStandaloneKeysProductInformation();
                _eventAggregator.GetEvent<ReloadLicenseListEvent>().Publish();

                LoggerInternal.WriteLine("InfoId:6e57cf85-c629-4885-997b-a1fc9e91de00\nExtracting ended standalone licenses");
                EndedLicenses = LicenseRepository.RetrieveEndedLicenses().ToList();

                LoggerInternal.WriteLine("InfoId:cc8157c6-4dd0-48b3-87dd-6fa9dfbfac7d\nExtracting network licenses");
                NetworkLicenses = GetNetworkFeatures();
                LoggerInternal.WriteLine("InfoId:ebe076f2-c493-4683-9e06-151efc723f1f\nChecking ServerConnectionAvailable");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:c3293f5d4cad430e8d667dcfab0e8789\n" + "Unexpected error occurred", ex);
            }
        }

        /// <summary>
        /// The local copy is loaded first so offline runs still have key information. When the
        /// server answers, a non-empty result replaces and persists it, while an empty or null
        /// result keeps the local copy. Maintenance dates and reactivations are applied only in the
        /// online branch.
        /// </summary>
        public void LoadStandaloneKeysProductInformation()
        {
            try
            {
                _linensesInformation = _localLicenseInfoRepository?.Load();
                if (InternetConnectionService.ServerConnectionAvailable())
                {
                    var maintenanceLicenseDatesFromServer = RetrieveLicensesInformationByKeysFromServer();
                    if (maintenanceLicenseDatesFromServer != null && maintenanceLicenseDatesFromServer.Count > 0)
                    {
                        _linensesInformation = new LicensesKeysInfo() { LicsKeysInfos = maintenanceLicenseDatesFromServer };
                        _localLicenseInfoRepository.Save(_linensesInformation);
                    }
                    LoadAndSetMaintenanceDates(maintenanceLicenseDatesFromServer);
                    ReactivateLicenses(maintenanceLicenseDatesFromServer);
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:9b11237cbc31489d9b59732849267967\n" + "Unexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Only licenses whose LicenseLifeCycle is Subscription receive a date, matched by
        /// activation key to the server entry's Code. A null list skips everything, and each
        /// license has its own try so one bad entry does not stop the rest.
        /// </summary>
        void LoadAndSetMaintenanceDates(List<MaintenanceLicenseModel> maintenanceLicenseDatesFromServer)
        {
            try
            {
                if (maintenanceLicenseDatesFromServer != null)
                {
                    foreach (var license in Licenses.Where(x => x.LicenseLifeCycle == (int)LicenseLifeCycle.Subscription).ToList())
                    {
                        try
                        {
                            var matchedItem = maintenanceLicenseDatesFromServer.Find(l => l.Code == license.ActivationKey);
                            if (matchedItem != null)
                            {
                                // If ValidUntil does not parse, TryParse leaves validUntil at
                                // DateTime.MinValue, and that value is still assigned.
                                DateTime.TryParse(matchedItem.ValidUntil, out DateTime validUntil);
                                license.MaintenanceValidUntil = validUntil;
                            }
                        }
                        catch(Exception ex)
                        {
                            LoggerInternal.WriteLine("ErrId:ecce0f6e503f47898da564e77438d1e3\n" + "Unexpected error occurred", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:15b45f259c954c3e900d203c27295436\n" + $"Load maintenance dates error", ex);
            }
        }

        /// <summary>
        /// Publishes one StartReactivationEvent per server entry whose Refresh flag is set, passing
        /// its Code as the key; a null list or one with no flagged entries publishes nothing.
        /// </summary>
        void ReactivateLicenses(List<MaintenanceLicenseModel> maintenanceLicenseDatesFromServer)
        {
            try
            {
                List<MaintenanceLicenseModel> reactivatedLicenses =
                    maintenanceLicenseDatesFromServer != null ? maintenanceLicenseDatesFromServer.Where(x => x.Refresh).ToList() : null;

                if (reactivatedLicenses != null && reactivatedLicenses.Any())
                {
                    foreach (var item in reactivatedLicenses)
                    {
                        _eventAggregator.GetEvent<StartReactivationEvent>().Publish(new StartReactivationEventArgs() { ReactivationKey = item.Code });
                    }
                }
            }
            catch(Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:99bc650c730b40c595011abff9ebc91f\n" + "Unexpected error occurred", ex);
            }
        }

        /// <summary>
        /// Returns an empty list when there are no licenses or the web request fails. Before
        /// calling the service it checks the cached RepositoryOptionProvider.MaintenanceDates. If
        /// the cached codes match the current keys exactly, the cached list is returned without a
        /// request. For example, keys A,B with cached codes A,B return the cache, while cached
        /// codes A,B,C give an intersection of 2 against 3 entries, so the service is called.
        /// </summary>
        public List<MaintenanceLicenseModel> RetrieveLicensesInformationByKeysFromServer()
        {
            List<MaintenanceLicenseModel> result = new List<MaintenanceLicenseModel>();

            try
            {
                var licenseList = new List<string>();
                Licenses.ForEach(x => licenseList.Add(x.ActivationKey));
                if (!licenseList.Any())
                {
                    return new List<MaintenanceLicenseModel>();
                }

                if (RepositoryOptionProvider.MaintenanceDates != null)
                {
                    // Clearing Refresh first means a returned cached list never triggers
                    // reactivation in ReactivateLicenses.
                    RepositoryOptionProvider.MaintenanceDates.ForEach(x => x.Refresh = false);
                    var intersectedKeys = licenseList.Intersect(RepositoryOptionProvider.MaintenanceDates.Select(x => x.Code)).ToList();
                    // Intersect drops duplicate keys, so distinct matches are compared against the
                    // raw sizes of both lists.
                    if (intersectedKeys.Count == RepositoryOptionProvider.MaintenanceDates.Count && intersectedKeys.Count == licenseList.Count)
                    {
                        return RepositoryOptionProvider.MaintenanceDates;
                    }
                }

                var maintenanceDatesService = new LicenseMaintenanceDatesWebRequestService();
                try
                {
                    result = maintenanceDatesService.GetMaintenanceDates(licenseList);
                }
                catch(Exception ex)
                {
                    LoggerInternal.WriteLine("ACTIVATED APPS: Maintenance dates not available error", ex);
                }                
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:cb0e6b92956e4562b242b08ba11d60ba\n" + "Unexpected error occurred", ex);
            }

            return result;
        }

        /// <summary>
        /// Free apps are Active without looking at licenses. Otherwise each feature is lowercased
        /// and compared to AppShortNameInternal as it stands. With several matches, the first
        /// non-trial, non-Ended license wins, then the first trial, then the first match; for
        /// example, an Ended full license plus a trial resolves to the trial. With no match,
        /// subscription apps are marked LicenseRequired and all others are reset to NotSet.
        /// </summary>
        public void LoadAppActivationStatus(AppModel app)
        {
            try
            {
                if (app.IsFree())
                {
                    app.ActivationStatus = AppActivationStatus.Active;
                }
                else if (Licenses.Any(l => l.Features.Any(f => f?.ToLower() == app.AppShortNameInternal)))
                {
                    var tl = Licenses.Where(a => a.Features.Any(n => n?.ToLower() == app.AppShortNameInternal)).ToList();

                    if (tl.Count == 1)
                        SetAppActivationStatus(tl[0], app);
                    else
                    {
                        var fullActive = tl.Where(l => !l.IsTrial && l.LicenseLifeCycle != (int)LicenseLifeCycle.Ended).FirstOrDefault();
                        if (fullActive != null)
                        {
                            SetAppActivationStatus(fullActive, app);
                        }
                        else
                        {
                            var trial = tl.Find(l => l.IsTrial);
                            if (trial == null)
                                trial = tl.FirstOrDefault();
                            SetAppActivationStatus(trial, app);
                        }
                    }
                }
                else if (app.AppCommerceType == AppCommercialType.Subscription)
                {
                    app.ActivationStatus = AppActivationStatus.LicenseRequired;
                }
                else
                {
                    app.LicenseType = LicenseType.NotSet;
                    app.ActivationStatus = AppActivationStatus.NotSet;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:a70bb79fdfae4fe99dbd24ff307c40a0\n" + "Unexpected error occurred", ex);
            }
        }

        /// <summary>
        /// The subscription-period tag sets the status first: a value under 60 on a non-trial
        /// license gives SubscriptionRenewal, otherwise Subscription, so 30 gives
        /// SubscriptionRenewal and 90 gives Subscription. The branches below are checked in order,
        /// so a network license never reaches the trial or ended cases, and Trial or TimeOver
        /// overwrite the status set from the tag.
        /// </summary>
        void SetAppActivationStatus(ILicenseItem license, AppModel app)
        {
            var features = license.Features;
            var tags = license.Tags;
            if (tags.Any(a => a.Key == "L:SubscriptionLicensePeriod") &&
                Int32.TryParse(tags["L:SubscriptionLicensePeriod"], out int subscriptionPeriod))
            {
                app.ActivationStatus = subscriptionPeriod < 60 && !license.IsTrial
                    ? AppActivationStatus.SubscriptionRenewal
                    : AppActivationStatus.Subscription;
            }
            if (features.Any(a => a?.ToLower() == app.AppShortNameInternal))
            {
                if (license.IsNetworkLicence)
                {
                    app.LicenseType = LicenseType.Standalone;
                }
                else if (license.IsSubscription)
                {
                    app.LicenseType = LicenseType.Subscription;
                }
                else if (license.IsTrial)
                {
                    app.ActivationStatus = AppActivationStatus.Trial;
                    app.LicenseType = LicenseType.Subscription;
                }
                else if (license.LicenseLifeCycle == (int)LicenseLifeCycle.Ended)
                {
                    app.ActivationStatus = AppActivationStatus.TimeOver;
                    app.LicenseType = LicenseType.NotSet;
                }
                else if (app.AppCommerceType == AppCommercialType.Free)
                {
                    app.ActivationStatus = AppActivationStatus.Active;
                }

                // Dates and the key are copied whenever a feature matches, whichever branch ran
                // above.
                app.ValidUntil = license.ValidUntil;
                app.ActiveLicenseKey = license.ActivationKey;
                app.MaintenanceValidUntil = license.MaintenanceValidUntil;
            }
        }

        /// <summary>
        /// Never returns null: an unknown, blank or failing key yields an empty sequence.
        /// </summary>
        public IEnumerable<String> GetActivatedFeaturesByLicenseKey(String key)
        {
            return GetLicenceByActivationKey(key)?.Features ?? Enumerable.Empty<String>();
        }

        /// <summary>
        /// Handler for ReloadActivatedAppsEvent; after rereading, it announces that both the
        /// license list and the app list should refresh.
        /// </summary>
        void Reload()
        {
            ReadLicenses();
            LoggerInternal.WriteLine("InfoId:ed96210d-d632-4d53-a5f1-e559e417fef7\nCall ReadLicenses()\nActivatedAppsRepository -> Reload()");
            _eventAggregator.GetEvent<ReloadLicenseListEvent>().Publish();
            _eventAggregator.GetEvent<ReloadAllAppsEvent>().Publish();
        }
        
        /// <summary>
        /// Feature names compare case-insensitively here. Each matching standalone license is
        /// collected, and each network group containing the feature adds one placeholder item
        /// flagged IsNetworkLicence. Standalone licenses win, and among them the one with the
        /// latest ValidUntil is picked. A network placeholder is returned only when no standalone
        /// license matches, and null when nothing matches.
        /// </summary>
        private ILicenseItem GetLicense(String featureName)
        {
            try
            {
                List<ILicenseItem> res = new List<ILicenseItem>();
                if (!String.IsNullOrWhiteSpace(featureName))
                {                
                    foreach (var item in Licenses)
                    {
                        foreach (var f in item.Features)
                        {
                            if (f.ToLower() == featureName.ToLower())
                            {
                                res.Add(item);
                            }
                        }
                    }
                }
                foreach (var item in NetworkLicenses)
                {
                    foreach (var f in item)
                    {
                        if (f.ToLower() == featureName.ToLower())
                        {
                            res.Add(new LicenseItemModel { IsNetworkLicence = true });
                            // One placeholder per group is enough, so the scan of that group stops
                            // at the first match.
                            break;
                        }
                    }
                }
                if (res.Count > 0)
                {
                    var _prioritized = res.FindAll(x => x.IsNetworkLicence == false);

                    var valid = _prioritized.OrderBy(y => y.ValidUntil).LastOrDefault();
                    if (valid == null)
                    {
                        valid = res.FindAll(x => x.IsNetworkLicence == true).FirstOrDefault();
                    }
                    return valid;
                }
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:56e8a94e734f495c817638742e820793\n" + "Unexpected error occurred", ex);
            }

            return null;
        }

        /// <summary>
        /// Reads network features only when SettingsModel.UseNetworkLicences is set, copying each
        /// extracted sequence into its own list; when the setting is off or on error, the result is
        /// an empty list, not null.
        /// </summary>
        List<List<String>> GetNetworkFeatures()
        {
            try
            {
                if (SettingsModel.UseNetworkLicences)
                {
                    NetworkLicenseFeaturesProvider nlf = new NetworkLicenseFeaturesProvider();
                    List<List<String>> res = new List<List<string>>();
                    nlf.Extract().ForEach(x => res.Add(x.ToList()));
                    return res;
                }

            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:dee9303068b14a32940f0b6c9024272c\n" + "Network licences read error", ex);
            }

            return new List<List<String>>();
        }
    }
}
