/*
 * Covers reward redemption. RedeemRewardModel describes one reward type with its points, icon and
 * os; RedeemRewardResponse carries the list of types from the server together with an accepted
 * points count; RedeemRewardActivationModel posts the chosen type id and contact details to the
 * same path.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Core
{
	public class RedeemRewardModel : BaseItem
	{
		[JsonProperty ("points")]
		public int Points { get; set; }

		[JsonProperty ("icon")]
		public string IconUrl { get; set; }

		[JsonProperty ("os")]
		public string PhoneOs { get; set; }

		/// <summary>
		/// Asks the server for the reward types this item's points could buy, sending this item's
		/// os in the query.
		/// </summary>
		public void GetRedeemRewardTypes(Action<RedeemRewardResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			// The same path as ActivateRedeem, where the GET method selects the listing rather
			// than the activation.
			var request = new AitRequest("/reward/redeem", RestSharp.Method.GET);
			request.AddParameter("os", PhoneOs);
			request.AutologInIfNeedAndExecuteAsync<RedeemRewardResponse>(successCallback, errorCallback);
		}
	}

	public class RedeemRewardResponse : BaseResponse
	{
		[JsonProperty ("redeem_types")]
		public List<RedeemRewardModel> RedeemRewardTypes { get; set; }
		
		[JsonProperty ("accepted_points")]
		public int AcceptedPoints { get; set; }

		[JsonIgnore]
		public bool HasRedeemRewards { get { return RedeemRewardTypes != null && RedeemRewardTypes.Any (); } }
	}

	public class RedeemRewardActivationModel
	{
		[JsonProperty ("reward_type_id")]
		public int RedeemRewardId { get; set; }

		[JsonProperty ("phone")]
		public string PhoneNumber { get; set; }

		[JsonProperty ("email")]
		public string Email { get; set; }

		public void ActivateRedeem(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/reward/redeem", RestSharp.Method.POST);
			// This object is serialized as the body, so its JSON names reward_type_id, phone and
			// email are what the server receives.
			request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
		}
	}
}
