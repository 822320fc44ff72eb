/*
 * Builds a comma-separated string of two-letter country codes from a product location and a
 * manufacturing map. Codes are appended in pairs, each converted by CountryIsoHelper.Alpha2ByName.
 * CreateMap passes its builder to GetGeneralCountries, which adds one pair for each listed general
 * country.
 */
using System.Collections.Generic;
using System.Text;

namespace RalviDor.Core
{
    public class RawMap
    {
        public string manufacturer { get; set; }
        public IList<Fabricator> fabricator { get; set; }
        public string s_general { get; set; }

        /// <summary>
        /// Returns empty for a null map or when nothing was appended. For example, location "Paris,
        /// France", manufacturer "Italy" and s_general "Spain" give the codes for France, Italy,
        /// Italy and Spain, in that order.
        /// </summary>
        public static string CreateMap(RawMap map, ProductInfo location)
        {
            if (map == null)
                return string.Empty;

            var sb = new StringBuilder();

            // add product location
            if (location != null)
            {
                var ss = location.Content.Split(',');
                // The last comma-separated part of the location content is taken as its country.
                var contry = ss[ss.Length - 1].Trim();
                sb.Append(CountryIsoHelper.Alpha2ByName(contry) + ",");
                sb.Append(CountryIsoHelper.Alpha2ByName(map.manufacturer) + ",");
            }

            // s_general takes precedence; the fabricator list is read only when s_general is
            // blank.
            if (!string.IsNullOrWhiteSpace(map.s_general))
            {
                GetGeneralCountries(sb, map.s_general, map.manufacturer);
            }
            else if (map.fabricator.Count > 0)
            {
                foreach (var d in map.fabricator)
                {
                    if (!string.IsNullOrWhiteSpace(d.country))
                    {
                        sb.Append(CountryIsoHelper.Alpha2ByName(map.manufacturer) + ",");
                        sb.Append(CountryIsoHelper.Alpha2ByName(d.country) + ",");

                        GetGeneralCountries(sb, d.general, d.country);
                    }
                }
            }

            if (sb.Length == 0)
                return string.Empty;

            // Drops the trailing comma left by the last append.
            return sb.ToString().Substring(0, sb.ToString().Length-1);
        }

        private static void GetGeneralCountries(StringBuilder sb, string general, string upper)
        {
            // Entries are not trimmed, so "A, B" looks up " B".
            var ss = general.Split(',');
            foreach (var s in ss)
            {
                sb.Append(CountryIsoHelper.Alpha2ByName(upper) + ",");
                sb.Append(CountryIsoHelper.Alpha2ByName(s) + ",");
            }
        }
    }
}
