/*
 * Checks a phone number and PIN pair locally and posts it to the password reset endpoint. The
 * result is reported through the success and error callbacks.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class PinVerificationModel
    {
        [JsonProperty("phone")]
        public String PhoneNumber { get; set; }

        [JsonProperty("pin")]
        public String Pin { get; set; }

        #region Public methods

        public Boolean IsValid(out ValidationError error)
        {
            Boolean result = true;
            error = ValidationError.None;

            // The phone number is checked first, so a bad number is reported even when the PIN is
            // also missing.
            if (!PhoneNumber.IsValidPhoneNumber())
            {
                result = false;
                error = ValidationError.IncorrectPhoneNumber;
            }
            else if (String.IsNullOrWhiteSpace(Pin))
            {
                result = false;
                error = ValidationError.PinIsRequired;
            }

            return result;
        }

        public void Verify(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/user/password/reset", Method.POST);
            request.AddBody(this);
            // Serializes this model as the body, so only the phone and pin fields are sent.
            request.AutologInIfNeedAndExecuteAsync<BaseResponse>(successCallback, errorCallback);
        }

        #endregion
    }
}
