/*
 * Three templates, valued 0 to 2, with Main as default 0.
 */
namespace Valdanix.DrareVan.UI.ViewModels
{


    public enum HelpSupportTemplate
    {
        Main,
        HelpSupportForm,
        HelpSupportRequestSent
    }
}
