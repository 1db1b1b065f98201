using Valdanix.DrareVan.Models;

namespace Ac.Licensing.Models
{
    /// <summary>
    /// Life cycle of a licence, kept as int in <see cref="ILicenseItem.LicenseLifeCycle"/>.
    /// Its values are the same as <see cref="AppActivationStatus"/>'s, as the code casts one to the other.
    /// </summary>
    public enum LicenseLifeCycle
    {
        NotSet = AppActivationStatus.None,
        Trial = AppActivationStatus.Trial,
        Subscription = AppActivationStatus.Subscription,
        SubscriptionRenewal = AppActivationStatus.SubscriptionRenewal,
        Ended = AppActivationStatus.Expired
    }

    /// <summary>
    /// The licence life cycle as the licence list names it; values of <see cref="LicenseLifeCycle"/>.
    /// </summary>
    public enum LicenseLifeCycleType
    {
        Permanent = LicenseLifeCycle.NotSet,
        Evaluation = LicenseLifeCycle.Trial,
        Maintenance = LicenseLifeCycle.Subscription,
        PastMain = LicenseLifeCycle.Ended
    }
}
