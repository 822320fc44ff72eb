/*
 * A message as received from the server: it adds id, type and the ts timestamp, kept as a raw
 * string, to LocalMessageModel's fields.
 */
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class MessageModel : LocalMessageModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        public MessageType MessageType { get; set; }

        [JsonProperty("ts")]
        public string Date { get; set; }
    }
}
