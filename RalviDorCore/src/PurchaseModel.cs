/*
 * Holds the full purchase record exchanged with the server: product, contact, warranty terms, date
 * text, photo URLs and certificate data, on top of the inherited id and status. A static method
 * fetches purchases from /purchase, optionally from a ts_id position. Two instance methods create
 * or update this purchase there; each first turns a blank contact email into null, then sends the
 * model as the request body.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
	public class PurchaseModel : BasePurchaseModel
	{
		[JsonProperty("scan_id")]
		public long ScanId { get; set; }

		[JsonProperty("barcode")]
		public string Barcode { get; set; }

		[JsonProperty("product_name")]
		public string ProductName { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

		[JsonProperty("email")]
		public string ContactEmail { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("reject_reason")]
		public string RejectReason { get; set; }

        /// <summary>
        /// The two Max fields may be absent, while the two warranty values default to 0 when
        /// missing.
        /// </summary>
        [JsonProperty("max_warranty")]
        public int? MaxManufacturerWarranty { get; set; }

        [JsonProperty("manufacturer_warranty")]
        public int ManufacturerWarranty { get; set; }

        [JsonProperty("max_ext_warranty")]
        public int? MaxExtendedWarranty { get; set; }

		[JsonProperty("extended_warranty")]
		public int ExtendedWarranty { get; set; }

		[JsonProperty("purchase_date")]
		public string PurchaseDate { get; set; }

		[JsonProperty("receipt_photos")]
		public List<string> ReceiptPhotos { get; set; }

		[JsonProperty("product_photos")]
		public List<string> ProductPhotos { get; set; }

		[JsonProperty("sn")]
		public string ActivationCode { get; set; }

		[JsonProperty("certificate")]
		public string Certificate { get; set; }

		[JsonProperty("product_image")]
		public string ProductImage { get; set; }

		public static async Task<PurchaseResponse> GetPurchasesAsync(long tsId)
		{
			var request = new AitRequest("/purchase", Method.GET);
			// A tsId of zero or less sends no ts_id parameter at all.
			if (tsId > 0) {
				request.AddParameter("ts_id", tsId);
			}
			return await request.newAutologInIfNeedAndExecuteAsync<PurchaseResponse>();
		}

		public void Purchase(Action<BasePurchaseModel> successCallback, Action<BaseResponse> errorCallback)
		{
            var request = new AitRequest("/purchase", Method.POST);
            // Must run before AddBody so the body holds the cleaned email. It changes this model
            // itself, not a copy.
            RemoveEmailIfEmpty();
            request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BasePurchaseModel>(successCallback, errorCallback);
		}

		public void UpdatePurchase(Action<BasePurchaseModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/purchase", Method.PUT);
            RemoveEmailIfEmpty();
            request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BasePurchaseModel>(successCallback, errorCallback);
		}

        public void RemoveEmailIfEmpty()
        {
            // Whitespace-only text such as "  " counts as empty; any other value is kept as is,
            // surrounding spaces included.
            if (string.IsNullOrWhiteSpace(ContactEmail)) {
                ContactEmail = null;
            } 
        }
	}
}
