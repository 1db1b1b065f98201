using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Prism.Events;
using Valdanix.DockLicensing;
using Valdanix.DrareVan.Activation;
using Valdanix.DrareVan.Activation.Events;
using Valdanix.DrareVan.Activation.NLM;
using Valdanix.DrareVan.Data.DataProviders;
using Valdanix.DrareVan.Data.Interfaces;
using Valdanix.DrareVan.Data.Repositories;
using Valdanix.DrareVan.Data.Repositories.AppRepositoriesMerge;
using Valdanix.DrareVan.Events;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.Constants;
using Valdanix.DrareVan.Services;
using Valdanix.DrareVan.Services.Utils;
using Valdanix.MsiAppInstaller.Models;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    /// <summary>J14-J19: activation and licence management, each ending where the licensing stand-in refuses.</summary>
    [Collection(WebStandIn.Collection)]
    public class ActivationTests
    {
        private const string Key = "AB3DE-12345-FGH8J-67890-KLMN0";

        [Fact]
        public async Task J14_KeyIsCheckedAndTheRefusalReachesTheUser()
        {
            using var web = new WebStandIn();
            var ea = new EventAggregator();
            var errors = new List<string>();
            ea.GetEvent<ErrorOccuredEvent>().Subscribe(e => errors.Add(e.Message));
            var activation = new ActivationViewModel(ea, NoProducts());

            activation.ActivationKey = "AB3DE–12345–FGH8J–67890–KLMN";
            Assert.Equal("AB3DE-12345-FGH8J-67890-KLMN", activation.ActivationKey);
            Assert.Contains("29", activation["ActivationKey"]);
            activation.ActivationKey = "AB3DE-12345-FGH8J-67890-KLM_0";
            Assert.NotNull(activation["ActivationKey"]);
            activation.ActivationKey = Key;
            Assert.Null(activation["ActivationKey"]);

            List<string> activated = await activation.ActivateAppsAsync();

            var refusal = await Assert.ThrowsAnyAsync<Exception>(() => SpAgentDecorator.ActivateLicense(Key));
            Assert.Empty(activated);
            Assert.Equal(new[] { refusal.Message }, errors);
        }

        [Fact]
        public void J15_TrialFormAsksForTheTrialCodeOrCancels()
        {
            var ea = new EventAggregator();
            StartTrialActivationEventArgs asked = null;
            TrialCompleteEventArgs completed = null;
            ea.GetEvent<StartTrialActivationEvent>().Subscribe(a => asked = a);
            ea.GetEvent<TrialCompleteEvent>().Subscribe(a => completed = a);
            var activation = new ActivationViewModel(ea, NoProducts());
            activation.Load();
            string guid = Guid.NewGuid().ToString();

            activation.ManageLicenses(); // the view left open before
            activation.StartTrial("Trial h7", guid, TrialType.Paid);
            Assert.True(activation.IsTrialMode && !activation.IsLicenseManagementMode);
            Assert.NotNull(activation.ClientInfoViewModel);
            activation.GetTrialCodeCommand.Execute(null);
            activation.CancelTrialCommand.Execute(null);

            Assert.Equal(guid, asked.ProductGuid);
            Assert.Equal(TrialCompletionStatus.Cancelled, completed.CompletionStatus);
            Assert.False(activation.IsTrialMode);
        }

        [Fact]
        public void J16_FreeToolRegistrationSavesTheClientInfoAndAsksToInstallTheTool()
        {
            string clientInfoFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DockConstant.FolderDockTools, "Dock", "ClientInfo.xml");
            string previous = File.Exists(clientInfoFile) ? File.ReadAllText(clientInfoFile) : null;
            using (var web = new WebStandIn())
            {
                try
                {
                    string guid = Guid.NewGuid().ToString();
                    web.Write("appstore.json", "{\"Products\":[{\"Guid\":\"" + guid + "\",\"Type\":\"Product\",\"Name\":\"Free h7\",\"ProductCommerceType\":\"Free\",\"Features\":[],\"Products\":[]}]}");
                    InternetConnectionService.WasChecked = false;
                    var store = new StoreAppsRepository();
                    store.HardAppStoreReload();
                    var ea = new EventAggregator();
                    DownloadAndInstallSingleProductEventArgs install = null;
                    ea.GetEvent<DownloadAndInstallSingleProductEvent>().Subscribe(a => install = a);
                    var activation = new ActivationViewModel(ea, new AllAppsRepository(new List<IAppRepository> { store }, new AppsRepositoryMergerByWeb()));
                    activation.Load();

                    activation.StartFreeToolRegistration(new StartFreeToolActivationEventArgs { PackName = "Free h7", PackGuid = guid });
                    var form = activation.ClientInfoViewModel;
                    form.Email = "h7@example.com";
                    form.ConfirmedEmail = "h7@example.org";
                    form.CurrentCountry = new List<string>(RegionalInfoUtils.Countries.Keys)[0];
                    form.Newsletter = false;
                    Assert.False(activation.RegisterFreeToolCommand.CanExecute(null));
                    form.ConfirmedEmail = "h7@example.com";
                    Assert.True(activation.RegisterFreeToolCommand.CanExecute(null));
                    activation.RegisterFreeToolCommand.Execute(null);

                    Assert.Equal("h7@example.com", ClientInfoProvider.ConstructRepository().Load().ClientInfo.Email);
                    Assert.Equal(guid, install.ProductGuid);
                }
                finally
                {
                    InternetConnectionService.WasChecked = false;
                    RepositoryOptionProvider.AppsStore = null;
                    if (previous == null)
                        File.Delete(clientInfoFile);
                    else
                        File.WriteAllText(clientInfoFile, previous);
                }
            }
        }

        [Fact]
        public async Task J17_LicenceListIsEmptyAndDeactivationIsRefused()
        {
            using (var web = new WebStandIn())
            {
                web.Write("appstore.json", "{}");
                InternetConnectionService.WasChecked = false;
                var activation = new ActivationViewModel(new EventAggregator(), NoProducts());
                activation.Load();

                Assert.Empty(activation.LicenseListModel.AllActiveLicenses);
                Assert.Empty(activation.GetAllActiveLicenses());
                activation.LicenseListModel.SelectedLicenses.Add(new LicenseListItemModel { LicenseKey = Key, Features = new List<string> { "tool" } });
                Assert.Empty(activation.Deactivate());
                Assert.False(await activation.RemoveLicenseAsync(Key));
                var licences = new ActivatedAppsRepository(new EventAggregator());
                licences.ReadLicenses();
                Assert.Empty(licences.GetActivatedFeaturesByLicenseKey(Key));
                InternetConnectionService.WasChecked = false;
            }
        }

        [Fact]
        public void J18_DistributorUrlIsValidatedSavedAndTestedAndNothingIsBorrowed()
        {
            using var web = new WebStandIn();
            string savedUrl = DistributorConfigurationRepository.Load();
            bool useNetwork = SettingsModel.UseNetworkLicences;
            try
            {
                SettingsModel.UseNetworkLicences = true;
                var ea = new EventAggregator();
                var errors = new List<string>();
                bool reloaded = false;
                ea.GetEvent<ErrorOccuredEvent>().Subscribe(e => errors.Add(e.Message));
                ea.GetEvent<ReloadActivatedAppsEvent>().Subscribe(() => reloaded = true);
                var nlm = new NLMViewModel(ea, new ActivatedAppsRepository(ea), NoProducts());

                nlm.DistributorUrl = "http://127.0.0.1";
                Assert.False(nlm.HasValidDistributorUrl(null));
                Assert.NotNull(nlm["DistributorUrl"]);
                nlm.DistributorUrl = "http://127.0.0.1:8731";
                Assert.Null(nlm["DistributorUrl"]);
                DistributorConfigurationRepository.Save(nlm);
                Assert.Equal("http://127.0.0.1:8731", DistributorConfigurationRepository.Load());
                Assert.False(DistributorDiagnosticsHelper.GetDiagnosticsInformation(new Uri(nlm.DistributorUrl)).AllVerificationsPassed);

                nlm.LoadNetworkLicenseList();
                Assert.Empty(nlm.NetworkLicenses);
                Assert.False(nlm.BorrowLicenseCommand.CanExecute(null));

                var borrowing = new AvailableCheckoutsViewModel(ea, NoProducts());
                Assert.Empty(borrowing.AvailableCheckouts);
                borrowing.SelectedCheckout = new AvailableCheckoutDetails { Id = "tool:Execute", AvailableUntil = DateTime.Today.AddDays(30) };
                borrowing.BorrowCommand.Execute(null);
                Assert.Equal(2, errors.Count);
                Assert.False(reloaded);

                nlm.ReleaseLicenseCommand.Execute(null);
                Assert.Empty(new CurrentCheckoutViewModel(ea).Features);
                Assert.False(nlm.IsBorrowed);
            }
            finally
            {
                SettingsModel.UseNetworkLicences = useNetwork;
                var config = SpDistributorConfiguration.GetConfig();
                config.UpdateServerUri(savedUrl);
                config.Save();
            }
        }

        [Fact]
        public void J19_ManualActivationIsRefusedAndAdvancedOptionsOpenAndClose()
        {
            string licenceFile = Path.GetTempFileName();
            using (var web = new WebStandIn())
            {
                InternetConnectionService.WasChecked = false;
                var activation = new ActivationViewModel(new EventAggregator(), NoProducts());
                activation.Load();
                var manual = activation.ManualActivationModel;

                Assert.False(manual.InstallLicenseCommand.CanExecute(null));
                manual.LicenseFilePath = licenceFile;
                manual.InstallLicenseCommand.Execute(null);
                var refusal = Assert.ThrowsAny<Exception>(() => SpAgentDecorator.InstallLicenseManually(new byte[0]));
                Assert.Equal(refusal.Message, manual.Message);

                activation.ShowAdvancedOptionsCommand.Execute(null);
                var options = Assert.IsType<AdvancedOptionsViewModel>(activation.CurrentContentTemplate);
                options.CloseCommand.Execute(null);
                Assert.Same(activation, activation.CurrentContentTemplate);
                Assert.False(activation.IsAdvancedOptionsMode);
                InternetConnectionService.WasChecked = false;
            }
            File.Delete(licenceFile);
        }

        private static IAllAppsRepository NoProducts()
        {
            return new AllAppsRepository(new List<IAppRepository>(), new AppsRepositoryMergerByWeb());
        }
    }
}
