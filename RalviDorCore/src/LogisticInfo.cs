/*
 * Looks up a scanned code by sending it as the code parameter of a GET to /logistic/barcode, after
 * checking locally that a code is present. The response describes the product, its assignments,
 * its owner and any pack contents. ItemType sorts the result into a single item, a multilevel pack
 * or a multipack, and AssignProductViewModel relies on that to place the scan.
 */
using System;
using RestSharp;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class LogisticInfo
	{
		/// <summary>
		/// Not serialized; it reaches the server only as a query parameter.
		/// </summary>
		[JsonIgnore]
		public string Databar { get; set; }

		public bool IsValid(out ValidationError error)
		{
			error = ValidationError.None;
			if (string.IsNullOrWhiteSpace (this.Databar))
			{
				error = ValidationError.DatabarIsRequired;
				return false;
			}
			return true;
		}

		public void Get(Action<LogisticInfoResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/logistic/barcode", Method.GET);
			request.AddParameter ("code", Databar);
			request.AutologInIfNeedAndExecuteAsync<LogisticInfoResponse>(successCallback, errorCallback);
		}
	}

	public class LogisticInfoResponse : AuthenticateResponse
	{
		[JsonProperty("id")]
		public long? ProductId { get; set; }

		[JsonProperty("gtin")]
		public string Gtin { get; set; }

		[JsonProperty("multipack_id")]
		public long? MultipackId { get; set; }

		[JsonProperty("barcodes")]
		public List<BarcodeModel> Barcodes { get; set; }

		[JsonProperty("assignments")]
		public List<Assignment> Assignments { get; set; }

		[JsonProperty("owner_id")]
		public long? OwnerId { get; set; }

		[JsonProperty("owner_name")]
		public string OwnerName { get; set; }

		[JsonProperty("multipack_info")]
		public SSCCInfo MultipackInfo { get; set; }

		/// <summary>
		/// Checked in order. A null multipack id together with an assignments list means a single
		/// item. Otherwise, pack info whose first barcode has no name means multilevel. Everything
		/// else falls through to multipack, including a null assignments list. For example,
		/// MultipackId 7 with a first pack barcode whose name is null gives Multilevel.
		/// </summary>
		public LogisticItemType ItemType
		{
			get
			{
				if (this.MultipackId == null && Assignments != null) {
					return LogisticItemType.Databar;
				} else if (MultipackInfo != null && MultipackInfo.Barcodes != null && MultipackInfo.Barcodes.Count > 0 && MultipackInfo.Barcodes [0].Name == null) {
					return LogisticItemType.Multilevel;
				} else {
					return LogisticItemType.Multipack;
				}
			}
		}
	}

	public class Assignment
	{
		[JsonProperty("ts")]
		public string Ts { get; set; }

		[JsonProperty("location")]
		public LogisticLocationModel Location { get; set; }

		[JsonProperty("participant")]
		public LogisticLocationModel Participant { get; set; }

		[JsonIgnore]
		public string FormattedDate { 
			get { return Ts.ToLocalDateTimeFormat(); }
		}
	}

	public class SSCCInfo
	{
		[JsonProperty("barcodes")]
		public IList<BarcodeModel> Barcodes { get; set; }

		[JsonProperty("owner_name")]
		public string OwnerName { get; set; }

		[JsonProperty("owner_id")]
		public long? OwnerId { get; set; }

		[JsonProperty("multipack_id")]
		public long? MultipackId { get; set; }
	}
}
