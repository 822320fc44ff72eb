/*
 * A chat message written on the device. The model validates the text, posts it to /device/chat and
 * fetches messages with a GET on the same resource, both through AitRequest's callback path.
 */
using System;
using Newtonsoft.Json;
using RalviDor.Core.Helpers;
using RestSharp;

namespace RalviDor.Core
{
    public class LocalMessageModel
    {
        [JsonProperty("channel_id")]
        public int ChannelId { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("scanid")]
        public long? ScanId { get; set; }

        #region Methods
        public bool IsValid(out ValidationError error)
        {
            var result = true;
            error = ValidationError.None;

            // Blank text and text of 512 characters or more both report MessageIsRequired; 511
            // characters still pass.
            if (string.IsNullOrWhiteSpace(Text) || Text.Length >= 512)
            {
                result = false;
                error = ValidationError.MessageIsRequired;
            }

            return result;
        }

        public void Send(Action<SendMessageResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            // This serializer drops null values, so an unset ScanId is left out of the body, while
            // default values such as ChannelId 0 are still sent.
            var request = new AitRequest("/device/chat", Method.POST)
            {
                JsonSerializer = new RestSharpJsonNetSerializer(
                    new JsonSerializer
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Include
                    })
            };
                
            request.AddBody(this);
                
            request.AutologInIfNeedAndExecuteAsync<SendMessageResponse>(successCallback, errorCallback);
                
            // Logged right after the request is started, before its outcome is known.
            UserAction.Log(UserActionType.SendMessage);
        }

        public static void GetMessages(int lastMessageId, Action<MessagesResponse> successCallback
            , Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/device/chat", Method.GET);
            // The caller's lastMessageId is sent as the message_id query parameter.
            request.AddParameter("message_id", lastMessageId);

            request.AutologInIfNeedAndExecuteAsync<MessagesResponse>(successCallback, errorCallback);
        }
        #endregion
    }
}
