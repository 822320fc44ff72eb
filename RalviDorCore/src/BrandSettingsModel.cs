/*
 * Holds one brand's privacy switches from the settings payload, mapped to the JSON keys id, name,
 * is_offer and is_info.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class BrandSettingsModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_offer")]
        public bool IsOffer { get; set; }

        [JsonProperty("is_info")]
        public bool IsInfo { get; set; }
    }
}
