/*
 * Id and name pair read from the JSON fields "id" and "name".
 */
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class BaseItem
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
