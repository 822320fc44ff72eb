/*
 * Server response carrying one nutrient entry, returned by /nutritional-stuff.
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class StuffResponse : BaseResponse
    {
        [JsonProperty("stuff")]
        public StuffModel Stuff { get; set; }
    }
}
