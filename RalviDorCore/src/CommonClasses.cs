/*
 * Response and item shapes for brand, location and product-type lists, filled from JSON by field
 * name. Brand adds read-only properties built from its two lists of numeric country codes: a
 * display category chosen by list size, and alphabetically sorted country names looked up through
 * CountryIsoHelper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class BrandsResponse : BaseResponse
    {
        [JsonProperty("brands")]
        public List<Brand> Brands { get; set; }
    }
    
    public class Brand : BaseItem
    {
        [JsonProperty("image_url")]
        public string ImageURL { get; set; }

        [JsonProperty("authenticity_check")]
        public List<int> AuthenticityCheckCountryCodes { get; set; }

        [JsonProperty("product_insight")]
        public List<int> ProductInsightCountryCodes { get; set; }

        /// <summary>
        /// Category for the authenticity-check codes; CountryDisplay sets how null, empty and
        /// longer lists map.
        /// </summary>
        public CountryDisplayType AuthenticityCheckCountryDisplay
        {
            get
            {
                return CountryDisplay(AuthenticityCheckCountryCodes);
            }
        }

        public CountryDisplayType ProductInsightCountryDisplay
        {
            get
            {
                return CountryDisplay(ProductInsightCountryCodes);
            }
        }

        /// <summary>
        /// Builds a new list on every read, so changing it leaves the codes alone; null codes give
        /// an empty list rather than null.
        /// </summary>
        public List<string> AuthenticityCheckCountries
        {
            get
            {
                if (AuthenticityCheckCountryCodes == null)
                {
                    return new List<string>();
                }

                // Sorting happens after lookup, so the order follows the names, not the order the
                // codes arrived in.
                var countries = AuthenticityCheckCountryCodes.ConvertAll(c => CountryIsoHelper.NameByCode(c));
                countries.Sort();

                return countries;
            }
        }

        public List<string> ProductInsightCountries
        {
            get
            {
                if (ProductInsightCountryCodes == null)
                {
                    return new List<string>();
                }

                var countries = ProductInsightCountryCodes.ConvertAll(c => CountryIsoHelper.NameByCode(c));
                countries.Sort();

                return countries;
            }
        }

        /// <summary>
        /// Null and empty differ: null (field absent or null in the JSON) gives Empty, an empty
        /// list gives WorldWide, one code gives SingleCountry, and two or more give List, e.g. [1,
        /// 2] yields List.
        /// </summary>
        public CountryDisplayType CountryDisplay(List<int> countryList)
        {
            if (countryList == null)
            {
                return CountryDisplayType.Empty;
            }

            if (countryList.Count == 0)
            {
                return CountryDisplayType.WorldWide;
            }

            if (countryList.Count == 1)
            {
                return CountryDisplayType.SingleCountry;
            }

            return CountryDisplayType.List;
        }
    }

    /// <summary>
    /// Locations carry only an id and a name, so they reuse BaseItem.
    /// </summary>
    public class LocationsResponse : BaseResponse
    {
        [JsonProperty("locations")]
        public List<BaseItem> Locations { get; set; }
    }


    public class ProductTypesResponse : BaseResponse
    {
        [JsonProperty("types")]
        public List<ProductType> ProductTypes { get; set; }
    }

    public class ProductType
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
