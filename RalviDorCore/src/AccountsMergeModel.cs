/*
 * Holds a phone number, password and Facebook token, checks the phone number and password locally,
 * and sends the object itself as the body of a PUT to /user/merge. The result comes back either
 * through callbacks or as an awaited task.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using System.Threading.Tasks;

namespace RalviDor.Core
{
	public class AccountsMergeModel
	{
		[JsonProperty("phone")]
		public string PhoneNumber { get; set; }

		[JsonProperty("password")]
		public string Password { get; set; }

		[JsonProperty("facebook_token")]
		public string FacebookToken { get; set; }

		public void Merge(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/user/merge", Method.PUT);
			request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BaseResponse> (successCallback, errorCallback);
		}

		public async Task<BaseResponse> MergeAsync()
		{
			var request = new AitRequest("/user/merge", Method.PUT);
			request.AddBody(this);
			return await request.newAutologInIfNeedAndExecuteAsync<BaseResponse> ();
		}

		/// <summary>
		/// Stops at the first failed check, so a bad phone number is reported before a missing
		/// password. The Facebook token is not checked.
		/// </summary>
		public bool IsValid(out ValidationError error)
		{
			error = ValidationError.None;
			if (!PhoneNumber.IsValidPhoneNumber ()) {
				error = ValidationError.IncorrectPhoneNumber;
				return false;
			}
			if (String.IsNullOrWhiteSpace (Password)) {
				error = ValidationError.PasswordIsRequired;
				return false;
			}
			return true;
		}
	}
}
