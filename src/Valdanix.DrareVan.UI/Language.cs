/*
 * Lists nine UI languages with ISO 639-1 codes as member names and readable Display names, valued
 * 0 to 8 in declared order, so es is 7.
 */
using System.ComponentModel.DataAnnotations;

namespace Valdanix.DrareVan.UI
{
    public enum Language
    {
        [Display(Name = "Czech")]
        cs,
        [Display(Name = "English")]
        en,
        [Display(Name = "French")]
        fr,
        [Display(Name = "Hungarian")]
        hu,
        [Display(Name = "Japanese")]
        ja,
        [Display(Name = "Polish")]
        pl,
        [Display(Name = "Portuguese")]
        pt,
        [Display(Name = "Spanish")]
        es,
        [Display(Name = "Dutch")]
        nl
    }
}
