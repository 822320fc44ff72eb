/*
 * RestSharp client that holds the session state AitRequest relies on: device, credentials, auth
 * token, registration flag and success callbacks. It puts a Device-Id header on outgoing requests.
 * The full constructor picks the base URL: the country proxy from AitProxy when one exists,
 * otherwise AppConfig.ApiBaseUrl. The parameterless constructor sets none of this, and Execute and
 * the untyped ExecuteAsync read Device.UniqueId, so Device must be assigned before either runs.
 */
using System;
using RestSharp;
using RestSharp.Deserializers;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;


namespace RalviDor.Core
{
    public class AitRestClient : RestClient
    {
        public DeviceModel Device { get; set; }
        public LogInModel Credentials { get; set; }
        public string AuthToken { get; set; }
        public bool DeviceIsRegistered { get; set; }

        public Action<BaseResponse> RegisterDeviceSuccesCallback { get; set; }
        public Action<LogInResponse> LogInSuccesCallback { get; set; }
        public AitProxyDelegates ProxyDelegates { get; set; }

        /// <summary>
        /// "Logged in" means only that a non-blank token is stored; clearing AuthToken is enough to
        /// make the next request log in again.
        /// </summary>
        public bool UserIsLoggedIn
        {
            get { return !string.IsNullOrWhiteSpace(AuthToken); }
        }

        public AitRestClient()
        {}

        public AitRestClient(DeviceModel device, bool deviceIsRegistered, LogInModel credentials, string token
            , Action<BaseResponse> registerDeviceSuccesCallback
            , Action<LogInResponse> logInSuccesCallback
            , AitProxyDelegates proxyDelegates)
        {
            Device = device;
            DeviceIsRegistered = deviceIsRegistered;
            Credentials = credentials;
            AuthToken = token;
            RegisterDeviceSuccesCallback = registerDeviceSuccesCallback;
            LogInSuccesCallback = logInSuccesCallback;
            Timeout = AppConfig.RequestTimeout;
            // Responses declared as application/json are parsed with Json.NET, so the Json.NET
            // attributes on response models apply.
            this.AddHandler("application/json", new RestSharpJsonNetDeserializer());
            ProxyDelegates = proxyDelegates;

            // A non-blank proxy URL for the device's country replaces the default API base URL.
            if (!string.IsNullOrWhiteSpace(AitProxy.GetProxyForCountry(proxyDelegates, device.CountryCode)))
            {
                BaseUrl = new Uri(AitProxy.GetProxyForCountry(proxyDelegates, device.CountryCode));
                
                // This callback is registered on ServicePointManager, so it applies to every
                // connection in the process, not only to this client. It accepts a certificate
                // only when there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
            }
            else
            {
                BaseUrl = new Uri(AppConfig.ApiBaseUrl);
            }
        }

        public override IRestResponse Execute(IRestRequest request)
        {
            // Any earlier Device-Id header is removed so that sending the same request again does
            // not leave two copies.
            var deviceIdParam = request.Parameters.FirstOrDefault(p => p.Name == "Device-Id");
            if (deviceIdParam != null)
            {
                request.Parameters.Remove(deviceIdParam);
            }

            request.AddHeader("Device-Id", Device.UniqueId);

            return base.Execute(request);
        }

        public override RestRequestAsyncHandle ExecuteAsync(IRestRequest request, Action<IRestResponse, RestRequestAsyncHandle> callback)
        {
            var deviceIdParam = request.Parameters.FirstOrDefault(p => p.Name == "Device-Id");
            if (deviceIdParam != null)
            {
                request.Parameters.Remove(deviceIdParam);
            }

            request.AddHeader("Device-Id", Device.UniqueId);

            return base.ExecuteAsync(request, callback);
        }


        /// <summary>
        /// Passes straight to RestSharp and adds no Device-Id header itself.
        /// </summary>
        public override RestRequestAsyncHandle ExecuteAsync<T>(IRestRequest request, Action<IRestResponse<T>, RestRequestAsyncHandle> callback)
        {
            return base.ExecuteAsync<T>(request, callback);
        }
    }
}
