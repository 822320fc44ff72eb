/*
 * Drives a two-step password reset. GetPin asks the server for a pin for the phone number, and
 * Reset sends phone, pin and new password to the same path with PUT, receiving a login-style
 * reply. PhoneIsValid covers the first step and IsValid the second; each reports only the first
 * failing check. ConfirmNewPassword is compared locally and is never sent.
 */
using Newtonsoft.Json;

using RestSharp;

using System;
namespace RalviDor.Core
{
        public class ResetPasswordModel
        {
            #region Properties

            [ JsonProperty ("phone")]
            public string PhoneNumber { get; set; }

            [ JsonProperty ("pin")]
            public string Pin { get; set; }

            [ JsonProperty ("new_password")]
            public string NewPassword { get; set; }

            [ JsonIgnore]
            public string ConfirmNewPassword { get; set; }
            #endregion

            public bool PhoneIsValid(out ValidationError error)
            {
                bool result = true;
                error = ValidationError.None;

                if (!PhoneNumber.IsValidPhoneNumber()) {
                    result = false;
                    error = ValidationError.IncorrectPhoneNumber;
                }
            
                return result;
            }
            public bool IsValid(out ValidationError error)
            {
                bool result = true;
                error = ValidationError.None;

                if (!PhoneNumber.IsValidPhoneNumber()) {
                    result = false;
                    error = ValidationError.IncorrectPhoneNumber;
                } else if (String.IsNullOrWhiteSpace (Pin)) {
                    result = false;
                    error = ValidationError.PinIsRequired;
                } else if (String.IsNullOrWhiteSpace (NewPassword) || NewPassword.Length<5) {
                    result = false;
                    error = ValidationError.PasswordIsRequired;
                } else if (NewPassword != ConfirmNewPassword) {
                    result = false;
                    error = ValidationError.ConfirmPasswordMismatch;
                }
            
                return result;
            }

            public void GetPin(Action<BaseResponse> successCallback, Action<BaseResponse> errorCallback)
            {
                var request = new AitRequest ("/user/password/reset", Method.GET);

                // The phone is sent as a query parameter without its leading plus, so "+123456789"
                // goes out as "123456789". A null PhoneNumber throws here.
                request.AddParameter ("phone", PhoneNumber.TrimStart('+'));
                // Both reset calls go through AutologInIfNeedAndExecuteAsync rather than the
                // device-registering path used by login.
                request.AutologInIfNeedAndExecuteAsync<BaseResponse> (successCallback, errorCallback);
            }

            public void Reset(Action<LogInResponse> successCallback, Action<BaseResponse> errorCallback)
            {
                var request = new AitRequest ("/user/password/reset", Method.PUT);

                request.AddBody (this);
                request.AutologInIfNeedAndExecuteAsync<LogInResponse> (successCallback, errorCallback);
            }
        }
}
