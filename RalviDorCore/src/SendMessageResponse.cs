/*
 * Server reply to a sent chat message, holding the message id and its timestamp string.
 */
using System;

using RestSharp;
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class SendMessageResponse : BaseResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("ts")]
        public String Date { get; set; }
    }
}
