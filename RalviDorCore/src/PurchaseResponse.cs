/*
 * Holds one batch of purchases together with the next ts_id position and a flag saying whether the
 * next batch is ready.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace RalviDor.Core
{
	public class PurchaseResponse : BaseResponse
	{
        [JsonProperty("next_ts_id")]
        public long? NextTsId { get; set; }

        [JsonProperty("next_package_ready")]
        public bool NextPackageReady { get; set; }

        [JsonProperty("purchases")]
		public List<PurchaseModel> Purchases { get; set; }

		[JsonIgnore]
		public bool HasPurchases
		{ 
			// False both when the list is missing and when it is empty.
			get{ return Purchases != null && Purchases.Any (); }
		}
	}
}
