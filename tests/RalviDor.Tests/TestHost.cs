using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using RalviDor.Core;
using RalviDor.Server;
using Xunit;

// The library's client factory and settings are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalviDor.Tests
{
    /// <summary>
    /// Before any test: the local database under a temporary HOME, the API service replacement on
    /// a free loopback port, and RALVIDOR_API_URL pointing at it before AppConfig is first read.
    /// </summary>
    public static class TestHost
    {
        public static WebApplication App;

        public static Store Store => App.Services.GetRequiredService<Store>();

        [ModuleInitializer]
        internal static void Start()
        {
            var home = Path.Combine(Path.GetTempPath(), "ralvidor-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", home);
            // The library's database folder (SpecialFolder.Personal) is HOME/Documents here and
            // counts only when it exists.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            App = ServerApp.Build("--urls", "http://127.0.0.1:0");
            App.Start();
            Environment.SetEnvironmentVariable("RALVIDOR_API_URL", App.Urls.First() + ServerApp.Prefix);
        }

        /// <summary>
        /// Runs a callback-style library call and hands back whichever answer came.
        /// </summary>
        public static Task<BaseResponse> Answer<T>(Action<Action<T>, Action<BaseResponse>> call) where T : BaseResponse
        {
            var done = new TaskCompletionSource<BaseResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            call(r => done.TrySetResult(r), e => done.TrySetResult(e));
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        public static async Task<T> Ok<T>(Action<Action<T>, Action<BaseResponse>> call) where T : BaseResponse
        {
            var answer = await Answer(call);
            Assert.True(answer is T && answer.IsSuccess, answer.Status + " " + answer.Reason + " " + answer.Message);
            return (T)answer;
        }

        public static async Task Fails<T>(string reason, Action<Action<T>, Action<BaseResponse>> call) where T : BaseResponse
        {
            var answer = await Answer(call);
            Assert.False(answer.IsSuccess);
            Assert.Equal(reason, answer.Reason);
        }

        /// <summary>
        /// Waits for the library's unawaited local database writes.
        /// </summary>
        public static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> done)
        {
            var value = default(T);
            for (int i = 0; i < 100; i++)
            {
                try { value = await read(); } catch (InvalidOperationException) { }
                if (value != null && done(value))
                    return value;
                await Task.Delay(50);
            }
            Assert.Fail("The local store never reached the expected state");
            return value;
        }
    }

    /// <summary>
    /// A device as the app sets up its client (AitApplication.InitializeRestClient): a fresh device
    /// id, the registered flag and ticket the callbacks store, and the saved credentials.
    /// </summary>
    public class Session
    {
        public readonly DeviceModel Device = new DeviceModel
        {
            UniqueId = "test-" + Guid.NewGuid().ToString("N"), Model = "Test phone", OS = "Android 9", Language = "en", CountryCode = "no"
        };
        public bool Registered;
        public string Token;
        public string Phone, Password;

        public Session()
        {
            Use();
        }

        /// <summary>
        /// Makes this the device the library's requests come from.
        /// </summary>
        public void Use()
        {
            HttpClientFactory.Get = () => new AitRestClient(Device, Registered,
                new LogInModel { PhoneNumber = Phone, Password = Password }, Token,
                r => Registered = true, r => Token = r.Token,
                new AitProxyDelegates { GetLastErrorDate = url => null, SetLastErrorDate = (url, date) => { } });
        }

        /// <summary>
        /// Logs in as the log-in screen does and keeps the credentials and ticket.
        /// </summary>
        public async Task<LogInResponse> LogIn(string phone, string password)
        {
            var response = await new LogInModel { PhoneNumber = phone, Password = password }.LogInAsync();
            Assert.True(response.IsSuccess, response.Reason);
            Phone = phone;
            Password = password;
            Token = response.Token;
            return response;
        }

        public async Task<LogInResponse> SignUp()
        {
            var phone = "+47" + Random.Shared.Next(10000000, 99999999);
            var response = await new RegistrationModel { PhoneNumber = phone, FirstName = "Test", LastName = "User", Password = "pass123" }.RegisterAsync();
            Assert.True(response.IsSuccess, response.Reason);
            Phone = phone;
            Password = "pass123";
            Token = response.Token;
            return response;
        }

        public async Task<AuthenticateResponse> Scan(string code)
        {
            var response = await new AuthenticateModel { Databar = code, Language = "en", CountryISO = "578" }.AuthenticateRequestAsync();
            Assert.True(response.IsSuccess, response.Reason);
            return response;
        }
    }
}
