/*
 * Defines four enum values: two Hidden and two Collapsed variants, each with an Invert
 * counterpart.
 */
namespace Valdanix.DrareVan.Style.Converters
{
    public enum VisibilityConverterParameter
    {
        NotNullToVisibilityHidden,
        NotNullToVisibilityHiddenInvert,
        NotNullToVisibilityCollapsed,
        NotNullToVisibilityCollapsedInvert
    }
}
