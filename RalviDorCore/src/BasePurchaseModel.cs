/*
 * Holds the server id and status text of a purchase. A typed status property maps that text to and
 * from the enum through a fixed five-entry table.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace RalviDor.Core
{
	public class BasePurchaseModel : BaseResponse
	{
		[JsonProperty("id")]
		public int? Id { get; set; }

		[JsonProperty("purchase_status")]
		public string PurchaseStatusName { get; set; }

        [JsonIgnore]
        public PurchaseStatus PurchaseStatusCode
		{ 
			get{ 
				// A missing or empty status is treated as Pending.
				if (string.IsNullOrEmpty (PurchaseStatusName)) {
					return PurchaseStatus.Pending;
				}

				// The server text is trimmed and lowercased before matching, so " Accept " maps to
				// Accepted.
				var status = PurchaseStatusCodes.FirstOrDefault (s => string.Equals (s.Value, PurchaseStatusName.Trim().ToLower())); 
				return !status.Equals (null) ? status.Key : PurchaseStatus.Pending;

			} 
			set{ 
				// Stores the table's text form of the status; a value that is not in the table
				// throws KeyNotFoundException.
				PurchaseStatusName = PurchaseStatusCodes [value];
			}
		}

		[JsonIgnore]
		private static Dictionary<PurchaseStatus, string> PurchaseStatusCodes
		{
			get
			{
				// A new dictionary is built on each read of this property.
				return new Dictionary<PurchaseStatus, string> {
					{ PurchaseStatus.Accepted, "accept" },
					{ PurchaseStatus.Pending, "pending" },				
					{ PurchaseStatus.Rejected, "reject" },
					{ PurchaseStatus.WarrantyMonitoring, "warranty_monitoring" },
					{ PurchaseStatus.Expired, "expired" },
				};
			}
		}
	}
}
