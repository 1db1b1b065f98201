namespace Valdanix.DrareVan.Models
{
    /// <summary>Licence type of an app or product.</summary>
    public enum LicenseType
    {
        NotSet,
        Unknown = NotSet,
        Standalone,
        Subscription,
        subscription = Subscription,
        RenewableSubscription,
        Network,
        NetworkLicense = Network,
        accessServer = Network,
        NetworkProduct,
        NetworkService,
        Borrowed,
        Maintenance
    }

    /// <summary>Commercial type of an app or product ("ProductCommerceType" in the catalogue).</summary>
    public enum AppCommercialType
    {
        Commercial,
        Free,
        ThirdPartyActivation,
        ThirdParty = ThirdPartyActivation,
        Subscription,
        Perpetual,
        TrialCommercial,
        ForLicensedUsers,
        PayPerUse,
        RHB,
        Hiden,
        maintenance,
        network
    }

    /// <summary>Installation state of an app on this PC.</summary>
    public enum AppStoreStatus
    {
        NotInstalledOnPc,
        NotInstall = NotInstalledOnPc,
        InstalledOnPcLatest,
        Installed = InstalledOnPcLatest,
        InstalledOnPcNeedsUpdate,
        NeedsToBeUpdated = InstalledOnPcNeedsUpdate,
        Update = InstalledOnPcNeedsUpdate,
        UpdateAvailable = InstalledOnPcNeedsUpdate
    }

    /// <summary>Kind of trial a product offers ("TrialType" in the catalogue).</summary>
    public enum TrialType
    {
        Free,
        Paid,
        ClientServer
    }

    /// <summary>State of a feature (app) as shown in a product page.</summary>
    public enum FeatureStateEnum
    {
        Installed,
        AvailableInRibbon,
        NotInstalled,
        NotActivated
    }
}
