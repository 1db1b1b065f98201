using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Valdanix.DrareVan.Services.Utils
{
    public class RegionalInfoUtils
    {
        #region Fields

        private static Dictionary<string, string> _countries;

        #endregion

        /// <summary>
        /// Countries by ISO two-letter code, with their English names, sorted by name.
        /// </summary>
        public static Dictionary<string, string> Countries
        {
            get
            {
                if (_countries == null)
                {
                    _countries = Regions()
                        .GroupBy(r => r.TwoLetterISORegionName)
                        .Select(g => g.First())
                        .OrderBy(r => r.EnglishName)
                        .ToDictionary(r => r.TwoLetterISORegionName, r => r.EnglishName);
                }
                return _countries;
            }
        }

        public static List<string> CountryNames => Countries.Values.ToList();

        /// <summary>
        /// The older country list, by region name (the form a stored country name may still have).
        /// </summary>
        public Dictionary<string, string> CountriesFormOldList
        {
            get
            {
                return Regions()
                    .GroupBy(r => r.Name)
                    .ToDictionary(g => g.Key, g => g.First().DisplayName);
            }
        }

        private static IEnumerable<RegionInfo> Regions()
        {
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region = null;
                try
                {
                    region = new RegionInfo(culture.Name);
                }
                catch
                {
                }
                if (region != null && region.TwoLetterISORegionName.Length == 2)
                    yield return region;
            }
        }
    }
}
