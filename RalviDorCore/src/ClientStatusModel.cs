/*
 * Sends a client's status for a chat channel to the server and asks whether support is online for
 * a channel. The JsonProperty names on the properties become the field names in the request body.
 */
using System;

using RestSharp;
using Newtonsoft.Json;


namespace RalviDor.Core
{
	public class ClientStatusModel
	{
		[JsonProperty ("channel_id")]
		public Int32 ChannelId { get; set; }
		[JsonProperty ("action")]
        public ClientStatus ClientStatus { get; set;}

        public ClientStatusModel (Int32 channelId, ClientStatus status)
		{
			this.ChannelId = channelId;
			this.ClientStatus = status;
		}

        public void Send()
        {
            AitRequest request = new AitRequest("/device/chat", Method.PUT);
            request.AddBody(this);
            // Both callbacks are null, so the outcome of this PUT is never reported to the caller.
            request.AutologInIfNeedAndExecuteAsync<BaseResponse>(null, null);
        }
			
        public static void GetSupportStatus(Int32 channleId, Action<SupportStatusResponse> successCallback,
			Action<BaseResponse> errorCallback)
		{
            AitRequest request = new AitRequest("/device/chat/channelstatus", Method.GET);
            request.AddParameter ("id", channleId);
            // The channel id goes as the "id" parameter, and the decoded Online flag reaches
            // successCallback.
            request.AutologInIfNeedAndExecuteAsync<SupportStatusResponse>(successCallback, errorCallback);
		}
	}

    public class SupportStatusResponse : BaseResponse
	{
		[JsonProperty ("online")]
		public Boolean Online { get; set; }
	}
}
