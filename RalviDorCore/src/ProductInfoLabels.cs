/*
 * Requests the product-info label schema for a scan and holds the labels returned, each adding an
 * id and optional reward points to the ProductInfo fields; callers can narrow the list to
 * image-type labels and test whether any remain.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace RalviDor.Core
{
	public class ProductInfoSchemaModel : BaseResponse
	{
		[JsonProperty("product_info_rewards")]
		public List<ProductInfoSchemaItem> Labels { get; set; }

		public static void GetSchema(long scanId, Action<ProductInfoSchemaModel> successCallback, Action<BaseResponse> errorCallback)
		{
			var request = new AitRequest ("/gtin/info", RestSharp.Method.GET);
			request.AddParameter ("scan_id", scanId);
			request.AutologInIfNeedAndExecuteAsync<ProductInfoSchemaModel> (successCallback, errorCallback);
		}

		public void FilterImageLabels()
		{
			// Labels must be non-null here, since Where throws on a null source; the three image
			// type codes are the only ones kept.
			Labels = Labels.Where (l => l.TypeCode == ProductInfoType.Image || l.TypeCode == ProductInfoType.StandaloneImage || l.TypeCode == ProductInfoType.CarouselImage).ToList ();
		}

		[JsonIgnore]
		public bool Empty { get { return Labels == null || !Labels.Any (); } }
	}

	public class ProductInfoSchemaItem : ProductInfo
	{
		[JsonProperty("label_id")]
		public int Id { get; set; }

		[JsonProperty("points")]
		public int? RewardPoints { get; set; }
	}
}
