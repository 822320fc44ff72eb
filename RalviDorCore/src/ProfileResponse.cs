/*
 * Holds the profile as returned by the server, including phone number and ambassador flag, and
 * provides an async fetch from /user/profile.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using System.Threading.Tasks;

namespace RalviDor.Core
{
	public class ProfileResponse : BaseResponse
	{
		[JsonProperty("name")]
		public string FullName{ get; set; }

		[JsonProperty("birthday")]
		public string Birthday{ get; set; }

		[JsonProperty("gender")]
		public string Gender{ get; set; }

		[JsonProperty("phone")]
		public string PhoneNumber{ get; set; }

		[JsonProperty("ba")]
		public bool UserIsAmbassador{ get; set; }

		[JsonIgnore]
		public DateTime? BirthdayDate
		{ 
			// Parsed from the Birthday text on every read, so it always reflects the current
			// string.
			get{ return Birthday.ToShortDate (); } 
		}

		public static async Task<ProfileResponse> GetAsync()
		{ 
			var request = new AitRequest("/user/profile", Method.GET);
			return await request.newAutologInIfNeedAndExecuteAsync<ProfileResponse>();
		}
	}

}
