/*
 * Requests locations for a scan one page at a time. It sends the scan id, an online-shops flag,
 * skip and take as parameters of a GET to /authenticate/locations. The response carries that page
 * of locations plus a total count.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;
using RestSharp;

namespace RalviDor.Core
{
	public class AuthenticateLocationModel : BaseItem
	{
		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		/// <summary>
		/// take - page size
		/// skip - how many items to skip
		/// </summary>
		public static int ItemsPerPage = 20;

		/// <summary>
		/// Skip and take are sent exactly as given, with no range checks.
		/// </summary>
		public static void GetLocations(string scanId, bool isOnlineShops, int skip, int take, Action<AuthenticateLocationResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/authenticate/locations", RestSharp.Method.GET);
			request.AddParameter ("scan_id", scanId);
			request.AddParameter ("is_online_shops", isOnlineShops);
			request.AddParameter ("skip", skip);
			request.AddParameter ("take", take);
			request.AutologInIfNeedAndExecuteAsync<AuthenticateLocationResponse> (successCallback, errorCallback);
		}

		/// <summary>
		/// Pages are zero-based. For example, page 2 with 20 items per page sends skip 40 and take
		/// 20.
		/// </summary>
		public static void GetLocations(string scanId, bool isOnlineShops, int page, Action<AuthenticateLocationResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var take = AuthenticateLocationModel.ItemsPerPage;
			var skip = AuthenticateLocationModel.ItemsPerPage * page;
			AuthenticateLocationModel.GetLocations (scanId, isOnlineShops, skip, take, successCallback, errorCallback);
		}
	}

    public class AuthenticateLocationResponse : BaseResponse
    {
        [JsonProperty("locations")]
		public List<AuthenticateLocationModel> Locations { get; set; }

        [JsonProperty("total")]
        public int TotalCount { get; set; }
    }
}
