/*
 * Holds the inputs for a product authenticity check and the user's answer about the result. The
 * [JsonIgnore] fields are sent as query parameters on GET /authenticate through the task path.
 * ScanId and answer form the JSON body of the PUT that Approve sends through the callback path.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class AuthenticateModel
    {
        [JsonIgnore]
        public string Databar { get; set; }
        [JsonIgnore]
        public long? BrandId { get; set; }
        [JsonIgnore]
        public string SerialNumber { get; set; }
        [JsonIgnore]
        public int Latitude { get; set; }
        [JsonIgnore]
        public int Longitude { get; set; }
        [JsonIgnore]
        public int Accurate { get; set; }
        [JsonIgnore]
        public DateTime LocationDate { get; set; }
        [JsonIgnore]
        public string Language { get; set; }
        [JsonIgnore]
        public string CountryISO { get; set; }

        [JsonProperty("scanid")]
        public long ScanId { get; set; }

        [JsonProperty("answer")]
        public bool InformationMatchProduct { get; set; }


        /// <summary>
        /// With a BrandId, SerialNumber is required and Databar is ignored; without one, Databar is
        /// required. AuthenticateRequestAsync makes the same choice.
        /// </summary>
        public bool IsValid(out ValidationError error)
        {
            error = ValidationError.None;

            if (!BrandId.HasValue && string.IsNullOrWhiteSpace(Databar))
            {
                error = ValidationError.DatabarIsRequired;
                return false;
            }

            if (BrandId.HasValue && string.IsNullOrWhiteSpace(SerialNumber))
            {
                error = ValidationError.SerialNumberIsRequired;
                return false;
            }

            return true;
        }

        public async System.Threading.Tasks.Task<AuthenticateResponse> AuthenticateRequestAsync()
        {
            var request = new AitRequest("/authenticate", Method.GET);

            if (BrandId.HasValue)
            {
                request.AddParameter("brand_id", BrandId.Value);
                request.AddParameter("sn", SerialNumber);
            }
            else
            {
                request.AddParameter("code", Databar);
            }

            request.AddParameter("lat", Latitude);
            request.AddParameter("lng", Longitude);
            request.AddParameter("gps_accurate", Accurate);
            request.AddParameter("gps_ts", LocationDate.ToServerFormat());
            request.AddParameter("language", Language);
            // Blank values and "0" are left out. Other values are left-padded to three characters,
            // so "76" is sent as "076".
            if (!String.IsNullOrWhiteSpace(CountryISO) && CountryISO != "0")
            {
                request.AddParameter("country_iso", CountryISO.PadLeft(3, '0'));
            }

            // Returns null when the device is offline or the call fails, as newExecuteAsync does.
            return await request.newAutologInIfNeedAndExecuteAsync<AuthenticateResponse>();
        }

        public void Approve(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/authenticate", Method.PUT);

            // Because of the [JsonIgnore] attributes, only scanid and answer go into the body.
            request.AddBody(this);

            request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
        }
    }
}
