/*
 * Validates a password change locally and sends the old and new passwords to the server. Change
 * does not call IsValid, so validation is a separate step.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace RalviDor.Core
{
    public class ChangePasswordModel
    {
        [JsonProperty("old_password")]
        public String Password { get; set; }

        [JsonProperty("new_password")]
        public String NewPassword { get; set; }

        /// <summary>
        /// Excluded from the request body; it is only compared against NewPassword during
        /// validation.
        /// </summary>
        [JsonIgnore]
        public String ConfirmNewPassword { get; set; }

        #region Validate, Change

        /// <summary>
        /// Checks run in order and only the first failure is reported. For example, Password "abc"
        /// with NewPassword "abcd" fails with NewPasswordIsRequired, because 4 characters is under
        /// the minimum of 5, before the equality or confirmation checks run.
        /// </summary>
        public Boolean IsValid(out ValidationError error)
        {
            Boolean result = true;
            error = ValidationError.None;

            if (String.IsNullOrWhiteSpace(Password))
            {
                result = false;
                error = ValidationError.PasswordIsRequired;
            }
            else if (String.IsNullOrWhiteSpace(NewPassword) || NewPassword.Length < 5)
            {
                result = false;
                error = ValidationError.NewPasswordIsRequired;
            }
            else if (Password == NewPassword)
            {
                result = false;
                error = ValidationError.OldAndNewPasswordAreEquals;
            }
            else if (NewPassword != ConfirmNewPassword)
            {
                result = false;
                error = ValidationError.ConfirmPasswordMismatch;
            }

            return result;
        }

        public void Change(Action<LogInResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/user/password", Method.PUT);
            request.AddBody(this);
            // The request runs asynchronously, so the action log below is written right after
            // sending, without waiting for success or failure.
            request.AutologInIfNeedAndExecuteAsync<LogInResponse>(successCallback, errorCallback);

            UserAction.Log (UserActionType.ChangePassword);
        }

        #endregion
    }
}
