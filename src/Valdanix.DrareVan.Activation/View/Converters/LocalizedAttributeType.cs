/*
 * Two-option enum, Current or AcMsiAppInstaller, in the view converters namespace.
 */
namespace Valdanix.DrareVan.Activation.View.Converters
{
    public enum LocalizedAttributeType
    {
        Current,
        AcMsiAppInstaller
    }
}
