/*
 * Builds a push-notification subscription for either the Android or the Baidu family and sends it
 * to the server as the JSON body of a PUT.
 */
using System;

using RestSharp;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class NotificationModel
	{
		[JsonProperty ("family")]
		public String Family { get ; private set; }

		[JsonProperty ("action")]
		public String Action { get ; private set; }

		[JsonProperty ("push_id")]
		public String PushId { get; set; }

        [JsonProperty ("baidu_channel")]
        public String BaiduChannelId { get; set; }

		/// <summary>
		/// Android push registration; any action other than Subscribe unsubscribes.
		/// </summary>
		public NotificationModel (PushAction action, String pushId)
		{
			Family = "android";
			if (action == PushAction.Subscribe)
				Action = "subscribe";
			else
				Action = "unsubscribe";
			this.PushId = pushId;
		}

        /// <summary>
        /// The Baidu variant sets the family to "baidu" and also carries the channel id; as in the
        /// Android constructor, any action other than Subscribe becomes "unsubscribe".
        /// </summary>
        public NotificationModel (PushAction action, String pushId, String baiduChannel)
        {
            Family = "baidu";
            this.PushId = pushId;
            this.BaiduChannelId = baiduChannel;
            if (action == PushAction.Subscribe)
                Action = "subscribe";
            else
                Action = "unsubscribe";
        }

        /// <summary>
        /// The server's reply is handed to successCallback or errorCallback; this method itself
        /// returns before the request finishes.
        /// </summary>
        public void Register(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
		{
            AitRequest request = new AitRequest("/device/notification", Method.PUT);
            request.AddBody(this);
            request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
		}

	}
}
