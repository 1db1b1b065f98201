/*
 * Outcome of an activation attempt, either Failed or Succeed.
 */
namespace Valdanix.DrareVan.Activation
{
    public enum ActivationResult
    {
        Failed,
        Succeed
    }
}
