/*
 * Links an image URL to a purchase, or unlinks it, by posting or deleting this object at
 * /purchase/image; the image is flagged as a receipt or product photo.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
	public class PurchaseImageModel
	{
		[JsonProperty("purchase_id")]
		public int PurchaseId { get; set; }

		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("is_receipt")]
		public bool IsReceipt { get; set; }

		public void Add(Action<BasePurchaseModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest("/purchase/image", Method.POST);
			request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BasePurchaseModel>(successCallback, errorCallback);
		}

		public void Remove(Action<BasePurchaseModel> successCallback, Action<BaseResponse> errorCallback)
		{
			// Removal sends the same three fields in its body as Add does.
			var request = new AitRequest("/purchase/image", Method.DELETE);
			request.AddBody(this);
			request.AutologInIfNeedAndExecuteAsync<BasePurchaseModel>(successCallback, errorCallback);
		}

	}
}
