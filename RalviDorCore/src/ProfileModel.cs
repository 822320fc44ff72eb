/*
 * Holds an editable user profile that checks its name and sends itself to the profile endpoint.
 */
using System;
using RestSharp;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class ProfileModel
	{
		[JsonIgnore]
		public bool NameIsOptional{ get; set; }

		[JsonProperty("name")]
		public string FullName{ get; set; }

		[JsonProperty("birthday")]
		public string Birthday{ get; set; }

		[JsonProperty("gender")]
		public string Gender{ get; set; }

		public bool IsValid(out ValidationError error)
		{
			error = ValidationError.None;

			// The name is the only rule checked, so when NameIsOptional is set every profile
			// passes.
			if (!NameIsOptional && string.IsNullOrWhiteSpace(FullName))
			{
				error = ValidationError.FirstNameIsRequired;
				return false;
			}	

			return true;
		}


		public void Update(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/user/profile", Method.PUT);
			request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
			// The action is logged as soon as the request starts, whatever its outcome.
			UserAction.Log(UserActionType.SaveSettings);
		}

		/// <summary>
		/// Compares the three fields sent to the server by ordinal string equality and ignores
		/// NameIsOptional. As an overload rather than an override, it is not used by code that
		/// calls object.Equals.
		/// </summary>
		public bool Equals (ProfileModel anotherProfile)
		{
			return anotherProfile != null &&
				FullName == anotherProfile.FullName &&
                Birthday == anotherProfile.Birthday &&
				Gender == anotherProfile.Gender;
				
		}
	}
}
