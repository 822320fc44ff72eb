/*
 * Holds login credentials and sends them to the server, choosing between phone login and Facebook
 * login by whether AccessToken is set. The callback form goes through the device-registering
 * execute path, and the awaitable form records the UTC time of a login that returned a ticket.
 * Call IsValid before either to check the input locally.
 */
using Newtonsoft.Json;
using Plugin.Settings;

using RestSharp;

using System;
using System.Threading.Tasks;

namespace RalviDor.Core
{
    public class LogInModel
    {
        #region Properties

        [ JsonProperty ("phone")]
        public string PhoneNumber { get; set; }

        [JsonProperty ("password")]
        public string Password { get; set; }

        [JsonProperty ("access_token")]
        public string AccessToken { get; set; }

        #endregion

        public void LogIn(Action<LogInResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            // A non-blank AccessToken selects the Facebook endpoint; a null, empty or whitespace
            // token falls back to the phone login.
            var request = String.IsNullOrWhiteSpace (AccessToken) ? new AitRequest ("/user/login", Method.POST) : new AitRequest("/user/login/facebook", Method.POST);

            request.AddBody (this);
            request.RegisterDeviceIfNeedAndExecuteAsync<LogInResponse> (successCallback, errorCallback);
        }

        public async Task<LogInResponse> LogInAsync()
        {
            var request = String.IsNullOrWhiteSpace (AccessToken) ? new AitRequest ("/user/login", Method.POST) : new AitRequest("/user/login/facebook", Method.POST);

            request.AddBody (this);
            var response = await request.newExecuteAsync<LogInResponse> ();

            if (response == null)
                return null;
        
            // Only a response carrying a ticket updates LastSessionTicketTime; a response without
            // one is still returned to the caller.
            if(response.Token != null)
                Helpers.Settings.LastSessionTicketTime = DateTime.UtcNow;

            return response;
        }

        #region Validation

        /// <summary>
        /// Checks the phone number first and then the password, so error holds only the first
        /// failure found.
        /// </summary>
        public bool IsValid(out ValidationError error)
        {
            error = ValidationError.None;
            if (!PhoneNumber.IsValidPhoneNumber())
            {
                error = ValidationError.IncorrectPhoneNumber;
                return false;
            }
            if (String.IsNullOrWhiteSpace (Password))
            {
                error = ValidationError.PasswordIsRequired;
                return false;
            }

            return true;
        }

        #endregion
    }
}
