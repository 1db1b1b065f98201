namespace Valdanix.DrareVan.Models
{
    /// <summary>
    /// Activation (licence) state of an app or product.
    /// The int values of Trial, Subscription, SubscriptionRenewal and Expired are the ones of
    /// <see cref="Ac.Licensing.Models.LicenseLifeCycle"/>, which is cast to this enum.
    /// </summary>
    public enum AppActivationStatus
    {
        /// <summary>No licence found (or not evaluated yet).</summary>
        None = 0,
        NotSet = None,
        NotActivated = None,
        NonActivated = None,
        LicenseRequired = None,
        Trial = 1,
        InTrial = Trial,
        Evaluation = Trial,
        Subscription = 2,
        SubscriptionRenewal = 3,
        /// <summary>Licence ended.</summary>
        Expired = 4,
        TimeOver = Expired,
        Active = 5,
        Activated = Active,
        Free,
        FreeTool = Free,
        ThirdPartyActivation,
        ThirdPartyLicense = ThirdPartyActivation,
        Maintenance,
        PerpetualMaintenance = Maintenance,
        Perpetual,
        SubscriptionExpired,
        ExpirationSoon,
        AddOn,
        Borrowed,
        NetworkActivated,
        NetworkActivatedUnlimited,
        ServerMaintenance,
        ServerSubscription,
        ServerTrial
    }
}
