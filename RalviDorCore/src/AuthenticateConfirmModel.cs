/*
 * Sends a scan id and location id as the body of a PUT to /authenticate/confirm. The new status is
 * delivered through the success callback.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
	public class AuthenticateConfirmModel
	{
		[JsonProperty("scan_id")]
		public string ScanId { get; set; }

		[JsonProperty("location_id")]
		public string LocationId { get; set; }

		public void Confirm(Action<AuthenticateConfirmResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/authenticate/confirm", Method.PUT);
            System.Console.WriteLine("Request: /authenticate/confirm");
			request.AddBody(this);
			// Unlike the other requests here, this one calls ExecuteAsync directly rather than
			// AutologInIfNeedAndExecuteAsync.
			request.ExecuteAsync<AuthenticateConfirmResponse> (successCallback, errorCallback);
		}
	}

	public class AuthenticateConfirmResponse: BaseResponse
	{
		[JsonProperty("new_status")]
		public string NewStatus { get; set; }
	}
}
