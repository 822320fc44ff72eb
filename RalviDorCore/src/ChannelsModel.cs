/*
 * Fetches the chat channel list from the service and deserializes it into channels that each carry
 * an id, a name and a chat-enabled flag.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class ChannelsModel : BaseResponse
	{
		[JsonProperty("channels")]
		public List<Channel> Channels { get; set; }

		public static void GetAll(Action<ChannelsModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/device/chat/channels", RestSharp.Method.GET);
			// The response type is inferred as ChannelsModel from successCallback, and the method
			// returns before any result exists, so the data arrives only through the callbacks.
			request.AutologInIfNeedAndExecuteAsync(successCallback, errorCallback);
		}
	}

	public class Channel
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("enabled_chat")]
		public bool Enabled { get; set; }
	}
}
