/*
 * Carries a device's model, operating system and language and posts them to the device
 * registration endpoint. Register reports through success and error callbacks, while RegisterAsync
 * awaits the reply; both build the same POST request.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json;

using RestSharp;
using Plugin.Settings;


namespace RalviDor.Core
{
    public class DeviceModel
    {
        #region Properties
        [JsonIgnore]
        public string UniqueId { get; set; }

        [JsonProperty ("type")]
        public string Model { get; set; }

        [JsonProperty ("os")]
        public string OS { get; set; }

        [JsonProperty ("language")]
        public string Language { get; set; }

        [JsonIgnore]
        public string CountryCode { get; set; }

        #endregion

        public void Register(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request =  new AitRequest ("/device/register", Method.POST);

            // The whole object is serialized as the body, so only the JsonProperty fields are
            // sent; UniqueId and CountryCode stay local.
            request.AddBody (this);
            request.ExecuteAsync<BaseResponse> (successCallback, errorCallback);
        }

        public async Task<BaseResponse> RegisterAsync()
        {
            var request =  new AitRequest ("/device/register", Method.POST);

            request.AddBody (this);
            return await request.newExecuteAsync<BaseResponse> ();
        }
    }
}
