/*
 * Reads and submits a product's rating. Both calls go to the same endpoint and deliver a
 * RatingResponse carrying the number of people who rated.
 */
using System;
using Newtonsoft.Json;
using RestSharp;


namespace RalviDor.Core
{
    public class RatingModel
    {
        [JsonProperty("scanid")]
        public long ScanId { get; set; }
        
        [JsonProperty("code")]
        public String Barcode { get; set; }

        [JsonProperty("rate")]
        public Single Rating { get; set; }
        	
		public void GetRating(Action<RatingResponse> successCallback, Action<BaseResponse> errorCallback)
		{
            var request = new AitRequest ("/product/rating", Method.GET);
            // The barcode travels as the "code" parameter; scan id and rate are not sent on this
            // read.
            request.AddParameter ("code", Barcode);
            request.AutologInIfNeedAndExecuteAsync<RatingResponse> (successCallback, errorCallback);
		}

        public void Rate(Action<RatingResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/product/rating", Method.POST);
            // Posts the whole model, so scan id, barcode and rate value are all sent.
            request.AddBody(this);
            request.AutologInIfNeedAndExecuteAsync<RatingResponse>(successCallback, errorCallback);
        }

        public Boolean IsValid(out ValidationError error)
        {
            error = ValidationError.None;
            return true;
        }
    }

    /// <summary>
    /// Adds the people count from the "total" field to the base response fields.
    /// </summary>
    public class RatingResponse : BaseResponse
    {
        [JsonProperty("total")]
        public Int32 PeopleAmount { get; set; }
    }
}
