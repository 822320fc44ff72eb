/*
 * Privacy settings that serve both as the GET /user/settings response and as the PUT body when
 * saving. Being a BaseResponse lets ExecuteAsync check IsSuccess on it.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class SettingsModel : BaseResponse
    {
        [JsonProperty("is_enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("brands")]
        public BrandSettingsModel[] Brands { get; set; }

        #region Methods
        public static void GetPrivacySettings(Action<SettingsModel> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/user/settings", Method.GET);
            request.AutologInIfNeedAndExecuteAsync<SettingsModel>(successCallback, errorCallback);
        }

        /// <summary>
        /// The save is logged as soon as the request starts, whether or not it succeeds.
        /// </summary>
        public void Save(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/user/settings", Method.PUT);
                
            request.AddBody(this);
                
            request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
                
            UserAction.Log(UserActionType.SavePrivacySettings);
        }

        /// <summary>
        /// Copies IsEnabled and each brand into new objects, so editing the copy leaves the
        /// original unchanged. Brand Name and the BaseResponse fields are not copied, and Brands
        /// must be non-null or the loop throws.
        /// </summary>
        public SettingsModel Clone()
        {
            var result = new SettingsModel() { IsEnabled = this.IsEnabled };

            var brands = new System.Collections.Generic.List<BrandSettingsModel>();

            foreach (var item in Brands)
            {
                brands.Add(new BrandSettingsModel() { Id = item.Id, IsInfo = item.IsInfo, IsOffer = item.IsOffer });
            }

            result.Brands = brands.ToArray();

            return result;
        }
        #endregion
    }
}
