/*
 * Turns locally stored UserAction rows into the JSON body that the server's log endpoint expects,
 * and posts it. ActionModel copies each row and formats its UTC time for the server.
 * SyncLogRequest bundles these copies with the device's current UTC time. Log sends through
 * callbacks and adds the language and country of the current client's device, while LogAsync
 * returns the reward response as a task.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using RestSharp;
using RestSharp.Deserializers;
using Newtonsoft.Json;

namespace RalviDor.Core
{
    public class ActionModel
    {
        /// <summary>
        /// Not serialized; it keeps the local row id alongside the copy that is sent.
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }

        [JsonProperty("ts")]
        public String Date { get; set; }

        [JsonProperty("action")]
        public String Action { get; set; }

        [JsonProperty("url")]
        public String Url { get; set; }

        [JsonProperty("number")]
        public String SerialNumber { get; set; }

        [JsonProperty("barcode")]
        public String Barcode { get; set; }

        [JsonProperty("result")]
        public String AuthenticateResult { get; set; }

        /// <summary>
        /// Nullable fields stay null when the action did not record them, and the serializer used
        /// in Log and LogAsync then leaves them out of the body.
        /// </summary>
        [JsonProperty("scan_id")]
        public long? ScanId { get; set; }

        [JsonProperty("tab_name")]
        public String TabName { get; set; }

        [JsonProperty("label_name")]
        public String LabelName { get; set; }

        [JsonProperty("percent")]
        public int? VideoPercent { get; set; }

        [JsonProperty("error_message")]
        public String ErrorMessage { get; set; }
        [JsonProperty("stack_trace")]
        public String StackTrace { get; set; }

        [JsonProperty("brand")]
        public String Brand { get; set; }

        [JsonProperty("shop")]
        public String Shop { get; set; }

        [JsonProperty("product")]
        public String Product { get; set; }

        [JsonProperty("lid")]
        public int? LabelId { get; set; }

        [JsonProperty("pid")]
        public int? ParticipantId { get; set; }

        [JsonProperty("lat")]
        public int? Latitude { get; set; }

        [JsonProperty("lng")]
        public int? Longitude { get; set; }

        [JsonProperty("accuracy")]
        public int? Accuracy { get; set; }

        /// <summary>
        /// A field-by-field copy; only DateUtc changes form, through ToServerFormat, and the local
        /// Id is carried over but never serialized.
        /// </summary>
        public static ActionModel Create(UserAction source)
        {
            return new ActionModel()
            {
                Id = source.Id,
                Date = source.DateUtc.ToServerFormat(),
                Action = source.Action,
                Url = source.Url,
                SerialNumber = source.SerialNumber,
                Barcode = source.Barcode,
                AuthenticateResult = source.AuthenticateResult,
                ScanId = source.ScanId,
                TabName = source.TabName,
                LabelName = source.LabelName,
                VideoPercent = source.VideoPercent,
                ErrorMessage = source.ErrorMessage,
                StackTrace = source.StackTrace,

                Brand = source.Brand,
                Shop = source.Shop,
                Product = source.Product,
                LabelId = source.LabelId,
                ParticipantId = source.ParticipantId,
                Latitude = source.Latitude,
                Longitude = source.Longitude,
                Accuracy = source.Accuracy
            };
        }
        /// <summary>
        /// Keeps the order of source, and an empty list gives an empty array.
        /// </summary>
        public static ActionModel[] TranslateFrom(List<UserAction> source)
        {
            return source.Select(s => Create(s)).ToArray();
        }
    }

    public class SyncLogRequest
    {
        [JsonProperty("current_phone_ts")]
        public String CurrentDeviceDate { get; set; }
        [JsonProperty("actions")]
        public ActionModel[] Actions { get; set; }

        [JsonProperty("language")]
        public String Language { get; set; }
        [JsonProperty("country_iso")]
        public String CountryISO { get; set; }

        /// <summary>
        /// The device time is taken when the request is created, not when it is sent, so any delay
        /// between the two is not reflected.
        /// </summary>
        public static SyncLogRequest Create(List<UserAction> actions)
        {
            return new SyncLogRequest()
            {
                CurrentDeviceDate = DateTime.UtcNow.ToServerFormat(),
                Actions = ActionModel.TranslateFrom(actions)
            };
        }

        public void Log(Action<RewardPointsModel> successCallback, Action<BaseResponse> errorCallback)
        {
            // Nulls are dropped from the body, but default values such as 0 are still written, so
            // a VideoPercent of 0 is sent while a missing one is not.
            AitRequest request = new AitRequest("/device/log", Method.POST)
            {
                JsonSerializer = new RestSharpJsonNetSerializer(new JsonSerializer()
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    })
            };
            AitRestClient client = HttpClientFactory.Get();
            // Without a device, Language and CountryISO keep whatever they already held (null by
            // default) and are then left out of the body.
            if (client.Device != null)
            {
                // The numeric country code is padded to three digits, so 40 becomes "040"; an
                // empty result or "0" leaves CountryISO unset.
                var iso = CountryIsoHelper.ToNumeric(client.Device.CountryCode).ToString();
                if (!string.IsNullOrEmpty(iso) && iso != "0")
                    CountryISO = iso.PadLeft(3, '0');  
                Language = client.Device.Language;
            }
            request.AddBody(this);
            request.AutologInIfNeedAndExecuteAsync<RewardPointsModel>(successCallback, errorCallback);
        }

        /// <summary>
        /// Uses the same body and serializer as Log, but does not fill Language or CountryISO here,
        /// so they are sent only if they were already set.
        /// </summary>
        public async Task<RewardPointsModel> LogAsync()
        {
            AitRequest request = new AitRequest("/device/log", Method.POST)
            {
                JsonSerializer = new RestSharpJsonNetSerializer(new JsonSerializer()
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    })
            };
            request.AddBody(this);
            return await request.newAutologInIfNeedAndExecuteAsync<RewardPointsModel>();
        }
    }
}
