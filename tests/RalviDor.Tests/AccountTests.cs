/*
 * Exercises the account layer of RalviDor.Core against the in-process host. Each test builds a
 * Session that the model calls then act for, and `Ok`, `Fails` and `Answer` run a model call and
 * check its outcome. Afterwards the host's `Store` of devices, tickets and pins is read back to
 * confirm what the service recorded. Several sessions may share one account, and `Use` switches
 * which one the calls act for.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalviDor.Core;
using Xunit;
using static RalviDor.Tests.TestHost;

namespace RalviDor.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task DeviceRegisters()
        {
            // A new Session starts unregistered, so RegisterAsync must record the device under the
            // session's UniqueId in the Store.
            var session = new Session();
            var response = await session.Device.RegisterAsync();
            Assert.True(response.IsSuccess);
            Assert.True(Store.Devices.ContainsKey(session.Device.UniqueId));
        }

        [Fact]
        public async Task DeviceUnknownToTheServiceRegistersAndTheCallIsRetried()
        {
            // Registered = true claims a registration the service never saw. The call must
            // therefore be refused, register the device and be retried, and Ok asserts that the
            // retried call succeeded.
            var session = new Session { Registered = true };
            await Ok<ChannelsModel>(ChannelsModel.GetAll);
            Assert.True(session.Registered);

            // The same recovery goes through a different model call, and afterwards the host knows
            // the second device.
            var other = new Session { Registered = true };
            Assert.NotNull((await RewardPointsModel.GetPointsAsync()).PointsCount);
            Assert.True(Store.Devices.ContainsKey(other.Device.UniqueId));
        }

        [Fact]
        public async Task FailureWithoutABodyReachesTheErrorCallback()
        {
            new Session { Registered = true };
            var get = HttpClientFactory.Get;
            // The previous factory is wrapped, so each client keeps its other settings and only
            // its base URL gains a path the host does not serve.
            HttpClientFactory.Get = () => { var client = get(); client.BaseUrl = new Uri(client.BaseUrl + "/gone"); return client; };
            Assert.Equal("network_unavailable", (await Answer<SettingsModel>(SettingsModel.GetPrivacySettings)).Reason);
            // The runtime's own message is used so the lookup matches exactly what a
            // NullReferenceException would have logged. No such UserAction means the body-less
            // failure reached the callback without crashing.
            var crash = new NullReferenceException().Message;
            Assert.Empty(await DataContext.Instance.DB.Table<UserAction>().Where(a => a.ErrorMessage == crash).ToListAsync());
        }

        [Fact]
        public async Task FacebookLogIn()
        {
            // The callback form with a token; the app's Facebook screen uses LogInAsync.
            new Session();
            await Fails<LogInResponse>("incorrect_access_token", new LogInModel { AccessToken = "fb-token-unknown" }.LogIn);
        }

        [Fact]
        public async Task StaleTicketLeadsToAFreshLogInAndTheCallGoesThrough()
        {
            // With a phone and password stored, the refused stale ticket can be replaced by a
            // fresh log in. The assertions check that the token changed and that the host issued
            // it.
            var session = new Session { Phone = "+4790000001", Password = "secret1", Token = "stale-ticket" };
            var settings = await Ok<SettingsModel>(SettingsModel.GetPrivacySettings);
            Assert.NotEmpty(settings.Brands);
            Assert.NotEqual("stale-ticket", session.Token);
            Assert.True(Store.Tickets.ContainsKey(session.Token));
        }

        [Fact]
        public async Task ForgedTicketWithoutStoredCredentialsIsRefused()
        {
            // A token with no phone or password leaves nothing to log in again with, so the
            // refusal stands.
            new Session { Token = "forged" };
            var answer = await Answer<SettingsModel>(SettingsModel.GetPrivacySettings);
            Assert.False(answer.IsSuccess);
        }

        [Fact]
        public async Task ChangePassword()
        {
            // The tablet signs up, and the second session logs in with the same credentials, so
            // two sessions hold tickets for one account.
            var tablet = new Session();
            await tablet.SignUp();
            var session = new Session();
            await session.LogIn(tablet.Phone, tablet.Password);
            await Fails<LogInResponse>("wrong_old_password", new ChangePasswordModel { Password = "nope1", NewPassword = "changed1" }.Change);
            // "pass123" is the password that SignUp gave the account.
            await Ok<LogInResponse>(new ChangePasswordModel { Password = "pass123", NewPassword = "changed1" }.Change);
            await Ok<SettingsModel>(SettingsModel.GetPrivacySettings);
            await session.LogIn(session.Phone, "changed1");

            // Use makes the tablet's session current again, and its ticket from before the change
            // is refused as "session_revoked".
            tablet.Use();
            await Fails<SettingsModel>("session_revoked", SettingsModel.GetPrivacySettings);
        }

        [Fact]
        public async Task ProfileIsReadAndUpdated()
        {
            var session = new Session();
            await session.SignUp();
            Assert.Equal("Test User", (await ProfileResponse.GetAsync()).FullName);
            await Ok<BaseResponse>(new ProfileModel { FullName = "Kari Nordmann", Birthday = "1990-01-02", Gender = "female" }.Update);
            var profile = await ProfileResponse.GetAsync();
            Assert.Equal("Kari Nordmann", profile.FullName);
            // The update sends no phone, so the profile keeps the one the session signed up with.
            Assert.Equal(session.Phone, profile.PhoneNumber);
        }

        [Fact]
        public async Task PushRegistration()
        {
            var session = new Session();
            await Ok<BaseResponse>(new NotificationModel(PushAction.Subscribe, "push-42").Register);
            // The Store keeps each device as JSON, with the push id nested under "push"/"push_id".
            Assert.Equal("push-42", (string)Store.Devices[session.Device.UniqueId]["push"]["push_id"]);
        }
    }
}
