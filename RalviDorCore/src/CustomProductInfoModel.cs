/*
 * Builds a product-info submission for one scan, made of the scan id, a language and a list of
 * labels, and posts the whole object as the JSON body of a request.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalviDor.Core
{
	public class CustomProductInfoModel
	{
		[JsonProperty("scan_id")]
		public long ScanId { get; set; }
		
		[JsonProperty("language")]
		public string Language { get; set; }

		[JsonProperty("labels")]
		public List<ProductInfoSchemaItem> Labels { get; set; }

		public static CustomProductInfoModel Create(long scanId, string lang, IEnumerable<ProductInfoSchemaItem> labels)
		{
			return new CustomProductInfoModel {
				ScanId = scanId,
				Language = lang,
				Labels = new List<ProductInfoSchemaItem> (labels)
			};
		}

		public void SubmitProductInfo(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest ("/gtin/info", RestSharp.Method.POST);
			request.AddBody (this);
			// Only a BaseResponse is expected back, and both outcomes are reported through the
			// callbacks.
			request.AutologInIfNeedAndExecuteAsync<BaseResponse> (successCallback, errorCallback);
		}
	}
}
