/*
 * Server reply holding a batch of chat messages and channels, plus a flag saying another package
 * is ready.
 */
using System.Collections.Generic;

using RestSharp;
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class MessagesResponse : BaseResponse
    {
        [JsonProperty("next_package_ready")]
        public bool NextPackageReady { get; set; }

        [JsonProperty("messages")]
        public List<MessageModel> Messages { get; set; }

        [JsonProperty("channels")]
        public List<Channel> Channels { get; set; }
    }
}
