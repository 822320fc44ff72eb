/*
 * Describes one scan report and the calls around it: static methods fetch brand, location and
 * product-type lists, IsValid checks the filled fields, and Report sends the model itself with PUT
 * to /inform. Each request is run through AutologInIfNeedAndExecuteAsync with the caller's success
 * and error callbacks.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;

namespace RalviDor.Core
{
    public class ReportModel
    {
        [JsonProperty("scanid")]
        public long ScanId { get; set; }

        [JsonProperty("brand_id")]
        public int? BrandId { get; set; }

        [JsonProperty("brand_name")]
        public string BrandName { get; set; }

        [JsonProperty("location_id")]
        public int? LocationId { get; set; }

        [JsonProperty("location_name")]
        public string LocationName { get; set; }

        [JsonProperty("product_type_code")]
        public string ProductTypeCode { get; set; }

        [JsonProperty("product_type_name")]
        public string ProductTypeName { get; set; }

        public void Report(Action<ReportResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/inform", Method.PUT);
            // Nulls and default values are left out of the body, so a null BrandId or LocationId
            // and a ScanId of 0 are not sent at all; the serializer is set before AddBody so the
            // body uses these settings.
            request.JsonSerializer = new RestSharpJsonNetSerializer(new JsonSerializer
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            });

            request.AddBody(this);

            request.AutologInIfNeedAndExecuteAsync(successCallback, errorCallback);
        }

        public static void GetBrands(Action<BrandsResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/product/brand", Method.GET);
            request.AutologInIfNeedAndExecuteAsync(successCallback, errorCallback);
        }

        /// <summary>
        /// Coordinates and accuracy are whole numbers here and go out as the lat, lng and
        /// gps_accurate parameters.
        /// </summary>
        public static void GetLocations(int latitude, int longitude, int accuracy, Action<LocationsResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/location", Method.GET);
            request.AddParameter("lat", latitude);
            request.AddParameter("lng", longitude);
            request.AddParameter("gps_accurate", accuracy);
            request.AutologInIfNeedAndExecuteAsync(successCallback, errorCallback);
        }

        public static void GetProductTypes(int? brandId, Action<ProductTypesResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/product/type", Method.GET);
            // A null or zero brand id adds no brand_id, so the request carries no brand filter.
            if (brandId != null && brandId != 0)
            {
                request.AddParameter("brand_id", brandId);
            }
            
            request.AutologInIfNeedAndExecuteAsync(successCallback, errorCallback);
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported, e.g. no brand plus a blank
        /// location gives BrandNameIsRequired. A brand passes with either an id or a non-blank
        /// name; location and product type are checked by name only, never by LocationId or
        /// ProductTypeCode.
        /// </summary>
        public bool IsValid(out ValidationError error)
        {
            error = ValidationError.None;
            if (BrandId == null && string.IsNullOrWhiteSpace(this.BrandName))
            {
                error = ValidationError.BrandNameIsRequired;
                return false;
            }

            if (string.IsNullOrWhiteSpace(LocationName))
            {
                error = ValidationError.ShopLocationIsRequired;
                return false;
            }

            if (string.IsNullOrWhiteSpace(ProductTypeName))
            {
                error = ValidationError.ProductTypeIsRequired;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Nullable, so a response without points leaves this null rather than 0.
    /// </summary>
    public class ReportResponse : BaseResponse
    {
        [JsonProperty("points")]
        public int? RewardPoints { get; set; }
    }
}
