/*
 * Sends the app's API requests only after making sure there is a login token and a registered
 * device. The callback path runs AutologInIfNeedAndExecuteAsync, then
 * RegisterDeviceIfNeedAndExecuteAsync, then ExecuteAsync, and each step continues from the success
 * handler of the one before. ExecuteAsync goes back into registration when the server says the
 * device is not registered, and AttemptCount limits how often. The task path runs
 * newAutologInIfNeedAndExecuteAsync, then CheckSessionTicket, then newExecuteAsync: it refreshes
 * the ticket header after 12 minutes and retries once after registering. Both paths read and write
 * AuthToken and DeviceIsRegistered on the client that HttpClientFactory.Get returned when the
 * request was built.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers;
using RalviDor.Core.Helpers;
using System.Net;
using System.Threading.Tasks;


namespace RalviDor.Core
{
    public class AitRequest : RestRequest
    {
        /// <summary>
        /// Name of the header that carries the login token; the code removes it before adding it
        /// again when the token changes.
        /// </summary>
        const string LoginedUserHeader = "Ralvidor-Mobile-Ticket";

        /// <summary>
        /// Counts forced re-registrations started by ExecuteAsync. It starts at 0 for each request
        /// object, so AppConfig.RequestAttemptCount limits each request instance on its own.
        /// </summary>
        public int AttemptCount { get; set; }

        /// <summary>
        /// Whatever HttpClientFactory.Get returns when the request is constructed; all token and
        /// registration state is read from and written to this object.
        /// </summary>
        AitRestClient client = HttpClientFactory.Get();
        /// <summary>
        /// Used only by the task path, which parses raw response content itself.
        /// </summary>
        RestSharpJsonNetDeserializer deserializer = new RestSharpJsonNetDeserializer();
        
        public AitRequest(string resource, Method method)
            : base(resource, method)
        {
            RequestFormat = DataFormat.Json;
            // The request body is sent as JSON through Json.NET, so Json.NET attributes on body
            // models decide which fields are sent.
            JsonSerializer = new RestSharpJsonNetSerializer();

            AttemptCount = 0;
        }

        public void AutologInIfNeedAndExecuteAsync<T>(Action<T> successCallback, Action<BaseResponse> errorCallback) 
            where T : new()
        {
            // Runs after a successful login. It reports the login, stores the new token on the
            // client, replaces the header and then continues to device registration and execution
            // with the caller's original callbacks.
            Action<LogInResponse> onSuccessAutoLogIn = (LogInResponse successResponse) =>
            {
                if (client.LogInSuccesCallback != null)
                {
                    client.LogInSuccesCallback(successResponse);
                }


                client.AuthToken = successResponse.Token;


                // The old header is removed first so the request carries only the new token and
                // not both.
                var param = Parameters.FirstOrDefault(p => p.Name == LoginedUserHeader);
                if (param != null)
                {
                    Parameters.Remove(param);
                }

                AddHeader(LoginedUserHeader, client.AuthToken);

                RegisterDeviceIfNeedAndExecuteAsync<T>(successCallback, errorCallback);
            };

            Action<BaseResponse> onErrorAutoLogIn = (BaseResponse errorResponse) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(errorResponse);
                }
            };


            if (client.UserIsLoggedIn)
            {
                AddHeader(LoginedUserHeader, client.AuthToken);

                // A logged-in user whose register-and-execute chain fails with UnknownError is
                // treated as having a stale token. The code logs in again and reruns the request
                // through onSuccessAutoLogIn. That rerun uses the plain errorCallback, so a second
                // UnknownError is passed on and does not loop.
                RegisterDeviceIfNeedAndExecuteAsync<T>(successCallback, (errorResponse) =>
                {
                    if (!errorResponse.IsSuccess && errorResponse.AitError == AitResponseError.UnknownError)
                    {
                        client.Credentials.LogIn(onSuccessAutoLogIn, onErrorAutoLogIn);
                    }
                    else
                    {
                        if (errorCallback != null)
                        {
                            errorCallback(errorResponse);
                        }
                    }
                });
            }
            else
            {
                // With no credentials, or with neither an access token nor a password, the request
                // is sent anonymously without the token header.
                if (client.Credentials == null 
                    || (string.IsNullOrWhiteSpace(client.Credentials.AccessToken)
                        && string.IsNullOrWhiteSpace(client.Credentials.Password)))
                {
                    RegisterDeviceIfNeedAndExecuteAsync<T>(successCallback, errorCallback);
                
                    return;
                }

                client.Credentials.LogIn(onSuccessAutoLogIn, onErrorAutoLogIn);
            }
        }

        public void RegisterDeviceIfNeedAndExecuteAsync<T>(
            Action<T> successCallback, 
            Action<BaseResponse> errorCallback)
            where T : new()
        {
            this.RegisterDeviceIfNeedAndExecuteAsync<T>(successCallback, errorCallback, forceRegisterDevice: false);
        }

        private void RegisterDeviceIfNeedAndExecuteAsync<T>(
            Action<T> successCallback, 
            Action<BaseResponse> errorCallback, bool forceRegisterDevice)
                where T : new()
        { 
            // Clearing the flag makes the check below run registration even if the client believed
            // the device was registered.
            if (forceRegisterDevice)
            {
                client.DeviceIsRegistered = false;
            }

            if (client.DeviceIsRegistered)
            {
                this.ExecuteAsync<T>(successCallback, errorCallback);
                return;
            }
         
            // Registration failure goes straight to the caller's error callback. Success notifies
            // RegisterDeviceSuccesCallback and then sends the request.
            client.Device.Register((successResponse) =>
            {
                if (client.RegisterDeviceSuccesCallback != null)
                {
                    client.RegisterDeviceSuccesCallback(successResponse);
                }

                this.ExecuteAsync<T>(successCallback, errorCallback);
            }, (errorResponse) =>
            {
                if (errorCallback != null)
                {
                    errorCallback(errorResponse);
                }
            });
        }
    
        public void ExecuteAsync<T>(Action<T> successCallback, Action<BaseResponse> errorCallback) 
            where T : new()
        {
            client.ExecuteAsync<T>(this, response =>
            {
                // Any of these counts as a network failure: no response, a timeout, or an Error or
                // None status that left no parsed data.
                if (response == null
                        || response.ResponseStatus == ResponseStatus.TimedOut
                        || (response.ResponseStatus == ResponseStatus.Error && response.Data == null)
                        || (response.ResponseStatus == ResponseStatus.None && response.Data == null))
                {
                    // A timeout while BaseUrl is something other than AppConfig.ApiBaseUrl records
                    // the time of the error for that URL through ProxyDelegates, then resends the
                    // same request at once.
                    if (response != null && response.ResponseStatus == ResponseStatus.TimedOut && !client.BaseUrl.Equals(new Uri(AppConfig.ApiBaseUrl)))
                    {
                        client.ProxyDelegates.SetLastErrorDate(client.BaseUrl.ToString(), DateTime.UtcNow.ToString("u"));
                        ExecuteAsync(successCallback, errorCallback);
                    }
                    else
                    {
                        // Other network failures are logged, and the caller receives
                        // NetworkUnavailableResponse. Any exception thrown inside the caller's
                        // callback is swallowed here.
                        UserAction.Log(new UserAction() { ActionType = UserActionType.NetworkError, StackTrace = Environment.StackTrace, ErrorMessage = response != null ? response.ErrorMessage : null });
                        if (errorCallback != null)
                        {
                            try
                            {
                                errorCallback(BaseResponse.NetworkUnavailableResponse);
                            }
                            catch (Exception)
                            {
                                //ignore
                            }
                        }
                    }
                }
                else
                {
                    var resultResponse = response.Data as BaseResponse;
                    // Success needs HTTP 200 or 201 and a body that is a BaseResponse with
                    // IsSuccess true. If T is not a BaseResponse, resultResponse is null and the
                    // reply always goes to the error branch.
                    if ((response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                        && resultResponse != null && resultResponse.IsSuccess)
                    {
                        if (successCallback != null)
                        {
                            successCallback(response.Data);
                        }
                    }
                    else
                    {
                        // Data that is not a BaseResponse falls back to
                        // NetworkUnavailableResponse, so the error callback never receives null.
                        var errorResult = response.Data as BaseResponse ?? BaseResponse.NetworkUnavailableResponse;
                        // Example with RequestAttemptCount of 2: the first DeviceIsNotRegistered
                        // reply raises AttemptCount from 0 to 1 and re-registers, the second
                        // raises it to 2, and the third reaches errorCallback because 2 < 2 fails.
                        if (errorResult.AitError == AitResponseError.DeviceIsNotRegistered && AttemptCount < AppConfig.RequestAttemptCount)
                        {
                            client.DeviceIsRegistered = false;

                            AttemptCount++;

                            RegisterDeviceIfNeedAndExecuteAsync(successCallback, errorCallback, forceRegisterDevice: true);
                        }
                        else if (errorCallback != null)
                        { 
                            errorCallback(errorResult);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Task-based counterpart of the callback path. The ticket is checked only when a token
        /// exists; otherwise the request goes out without the token header.
        /// </summary>
        public async Task<T> newAutologInIfNeedAndExecuteAsync<T>()
        {
            if (client.UserIsLoggedIn)
            {
                await CheckSessionTicket();
            }

            return await newExecuteAsync<T>();
        }

        private async Task CheckSessionTicket()
        {
            // If LastSessionTicketTime is more than 12 minutes in the past, the code logs in
            // again; otherwise it sends the current token.
            if (Helpers.Settings.LastSessionTicketTime.AddMinutes(12) < DateTime.UtcNow)
            {
                var successResponse = await client.Credentials.LogInAsync();
                // A failed login returns without adding any token header.
                if (successResponse == null)
                {
                    return;
                }
                
                client.AuthToken = successResponse.Token;

                // AuthToken has already been overwritten at this point, so a blank token returned
                // by login also makes UserIsLoggedIn false on the client.
                if (string.IsNullOrWhiteSpace(client.AuthToken))
                {
                    return;
                }

                var param = Parameters.FirstOrDefault(p => p.Name == LoginedUserHeader);
                if (param != null)
                {
                    Parameters.Remove(param);
                }

                AddHeader(LoginedUserHeader, client.AuthToken);
            }
            else
            {
                AddHeader(LoginedUserHeader, client.AuthToken);
            }
        }

        /// <summary>
        /// Returns default(T) when there is no connection or when any exception occurs, so callers
        /// receive null for reference types instead of an error.
        /// </summary>
        public async Task<T> newExecuteAsync<T>()
        {
            if (Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                UserAction.Log(UserActionType.NetworkError);

                return default(T);
            }

            try
            {
                
                // ConfigureAwait(false) means the code after this await may run off the caller's
                // synchronization context.
                var response = await client.ExecuteTaskAsync(this).ConfigureAwait(false); 

                // The body is first parsed as BaseResponse to look for DeviceIsNotRegistered. If
                // found, the device is registered and the request is sent once more; the second
                // response is not checked again.
                if (await CheckForError(deserializer.Deserialize<BaseResponse>(response)))
                {
                    response = await client.ExecuteTaskAsync(this).ConfigureAwait(false);
                }

                return deserializer.Deserialize<T>(response);
            }
            catch (Exception e)
            {
                Console.WriteLine("Server status: " + e.Message);
            }

            return default(T);
        }

        /// <summary>
        /// Returns true only after a registration attempt triggered by DeviceIsNotRegistered; the
        /// result of that registration is not inspected.
        /// </summary>
        private async Task<bool> CheckForError(BaseResponse response)
        {
            if (response == null)
            {
                return false;
            }

            if (response.AitError == AitResponseError.DeviceIsNotRegistered)
            {
                await client.Device.RegisterAsync();

                return true;
            }

            return false;
        }

        
        /// <summary>
        /// Debug helper that prints the request's Resource under the "Method" label, then either
        /// the error message or the raw content.
        /// </summary>
        void WriteResponseToConsoleFromAsync(RestResponseBase response)
        {
            Console.WriteLine("------------------------------------------------");

            if (response != null && response.Request != null)
            {
                Console.WriteLine("Method: " + Resource);
                Console.WriteLine(string.Format("Status: {0}", response.StatusCode));

                if (response.ResponseStatus == ResponseStatus.Error)
                {
                    Console.WriteLine("Error: " + response.ErrorMessage);
                }
                else
                {
                    Console.WriteLine("Result: " + response.Content);
                }
            }
        }
    }
}
