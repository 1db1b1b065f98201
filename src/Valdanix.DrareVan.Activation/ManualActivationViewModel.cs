using Valdanix.DockLicensing;
using Valdanix.DrareVan.Models.BaseClasses;
using Valdanix.DrareVan.Mui;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Input;

namespace Valdanix.DrareVan.Activation
{
    /// <summary>
    /// Offline activation: the licence file obtained for the activation key is installed into the licence store.
    /// </summary>
    public class ManualActivationViewModel : ModelBase, IViewModel
    {
        #region Fields

        private ActivatedAppsRepository _activatedAppsRepository;
        private string _licenseFilePath;
        private string _message;

        #endregion

        public ManualActivationViewModel(ActivatedAppsRepository activatedAppsRepository, string activationKey)
        {
            _activatedAppsRepository = activatedAppsRepository;
            ActivationKey = activationKey;

            BrowseLicenseFileCommand = new RelayCommand(BrowseLicenseFile);
            InstallLicenseCommand = new RelayCommandWithRS(InstallLicense, CanInstallLicense);
        }

        #region Properties

        public string ActivationKey { get; }

        public string LicenseFilePath
        {
            get { return _licenseFilePath; }
            set
            {
                _licenseFilePath = value;
                OnPropertyChanged(nameof(LicenseFilePath));
            }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public ICommand BrowseLicenseFileCommand { get; private set; }
        public RelayCommandWithRS InstallLicenseCommand { get; private set; }

        #endregion

        #region Methods

        private void BrowseLicenseFile(object obj)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                LicenseFilePath = dialog.FileName;
            }
        }

        private bool CanInstallLicense(object obj)
        {
            return !string.IsNullOrWhiteSpace(LicenseFilePath) && File.Exists(LicenseFilePath);
        }

        private void InstallLicense(object obj)
        {
            try
            {
                SpAgentDecorator.InstallLicenseManually(File.ReadAllBytes(LicenseFilePath));
                LoggerInternal.WriteLine("InfoId:3c1f0d52-8a77-4d0e-9f55-52b8e0f2a6d1\nLicense file installed manually");
                _activatedAppsRepository?.ReadLicenses();
                Message = MuiHelper.TranslateText("messageActivationSuccessfull", "Activation successful");
            }
            catch (Exception ex)
            {
                LoggerInternal.WriteLine("ErrId:9d6e1c4b-2f1a-4b7e-8c3d-1e5f7a9b0c2d" + "\nUnexpected error occurred", ex);
                Message = ex.Message;
            }
        }

        #endregion
    }
}
