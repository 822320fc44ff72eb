/*
 * Fetches logistic locations with a GET to /logistic/location, sending the RMA flag as the text
 * true or false. Each location has address, contact, chain and a nested participant. CountryName
 * and FullAddress build display text from these parts, and ContainsString filters locations
 * against a search text.
 */
using System;
using System.Collections.Generic;
using RestSharp;
using Newtonsoft.Json;
using System.Text;

namespace RalviDor.Core
{
	public class LogisticLocationResponse : BaseResponse
	{
		[JsonProperty("locations")]
		public List<LogisticLocationModel> Locations { get; set; }

		public static void Get(bool isRMA, Action<LogisticLocationResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/logistic/location", Method.GET);
			request.AddParameter ("rma", isRMA ? "true" : "false");
			request.AutologInIfNeedAndExecuteAsync<LogisticLocationResponse>(successCallback, errorCallback);
		}
	}

	public class LogisticLocationModel
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		[JsonProperty("postcode")]
		public string Postcode { get; set; }

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("country_iso")]
		public string CountryIso { get; set; }

		[JsonProperty("contact")]
		public string Contact { get; set; }

		[JsonProperty("phone")]
		public string Phone { get; set; }

		[JsonProperty("lat")]
		public string Lat { get; set; }

		[JsonProperty("lng")]
		public string Lng { get; set; }

		[JsonProperty("chain_id")]
		public long? ChainId { get; set; }

		[JsonProperty("chain_name")]
		public string ChainName { get; set; }

		[JsonProperty("participant")]
		public LogisticLocationModel Participant { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("gln")]
		public string Gln { get; set; }

		[JsonProperty("types")]
		public List<string> Types { get; set; }

		[JsonIgnore]
		public string CountryName
		{
			get
			{
				// CountryIso is parsed as an integer, so it must hold a numeric code. Empty or
				// null gives an empty name.
				if (!String.IsNullOrEmpty (CountryIso))
					return CountryIsoHelper.NameByCode(int.Parse(CountryIso));
				return string.Empty;
			}
		}

		[JsonIgnore]
		public string FullAddress
		{
			// Joins the non-empty parts in address, city, state, postcode, country order, each
			// followed by ", " except the country. When the country is empty a trailing separator
			// remains: address "A" and city "B" alone give "A, B, ".
			get
			{
				var builder = new StringBuilder ();
				if (!String.IsNullOrEmpty (Address))
					builder.Append (Address + ", ");
				if (!String.IsNullOrEmpty (City))
					builder.Append (City + ", ");
				if (!String.IsNullOrEmpty (State))
					builder.Append (State + ", ");
				if (!String.IsNullOrEmpty (Postcode))
					builder.Append (Postcode + ", ");
				if (!String.IsNullOrEmpty (CountryName))
					builder.Append (CountryName);

				return builder.ToString ();
			}
		}

		/// <summary>
		/// Case-insensitive substring match on the name or the full address. Empty or whitespace
		/// search text matches every location. For example, "MAIN" matches an address containing
		/// "Main".
		/// </summary>
		public bool ContainsString(string s)
		{
			if (string.IsNullOrWhiteSpace (s))
				return true;

			s = s.ToLower ();
			return  (Name != null && Name.ToLower().Contains(s)) || (FullAddress != null && FullAddress.ToLower().Contains(s));
		}
	}
}
