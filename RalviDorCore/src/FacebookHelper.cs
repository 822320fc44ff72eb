/*
 * Asks the public Facebook Graph API for the object at a page path and reports the returned id
 * through callbacks.
 */
using RestSharp;
using System;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class FacebookHelper
	{
        [Obsolete("Facebook restrict that Graph method")]
		public static void GetPageId(string pageUrl, Action<FacebookResponse> successCallback)
		{
			// No error callback is passed, so a failed lookup is silent.
			GetPageId(pageUrl, successCallback, null);
		}

        [Obsolete("Facebook restrict that Graph method")]
		public static void GetPageId(string pageUrl, Action<FacebookResponse> successCallback,  Action<IRestResponse> errorCallback)
		{
			var client = new RestClient ();

			var request = new RestRequest("https://graph.facebook.com/" + pageUrl, Method.GET);
			client.ExecuteAsync<FacebookResponse>(request, response => {
				// Success needs both a parsed body and a non-empty id. Every other outcome,
				// including a failed request with no body, goes to the error callback when one is
				// given.
				if (response.Data != null && !string.IsNullOrEmpty(response.Data.Id)) {
					successCallback(response.Data);
				} else {
					if (errorCallback != null) {
						errorCallback (response);
					}
				}
			});
		}
	}

	public class FacebookResponse
	{
		[JsonProperty("id")]
		public string Id{ get; set; }
	}
}
