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
            var session = new Session();
            var response = await session.Device.RegisterAsync();
            Assert.True(response.IsSuccess);
            Assert.True(Store.Devices.ContainsKey(session.Device.UniqueId));
        }

        [Fact]
        public async Task DeviceUnknownToTheServiceRegistersAndTheCallIsRetried()
        {
            var session = new Session { Registered = true };
            await Ok<ChannelsModel>(ChannelsModel.GetAll);
            Assert.True(session.Registered);

            var other = new Session { Registered = true };
            Assert.NotNull((await RewardPointsModel.GetPointsAsync()).PointsCount);
            Assert.True(Store.Devices.ContainsKey(other.Device.UniqueId));
        }

        [Fact]
        public async Task SignUpThenLogIn()
        {
            var session = new Session();
            var signUp = await session.SignUp();
            Assert.NotNull(signUp.Token);
            var logIn = await session.LogIn(session.Phone, session.Password);
            Assert.True(logIn.Accounts.PhoneNumber);
            Assert.Contains(UserRole.Autorized, logIn.UserRoles);
        }

        [Fact]
        public async Task WrongPasswordFailsWithItsReason()
        {
            new Session();
            await Fails<LogInResponse>("incorrect_phone_or_password", new LogInModel { PhoneNumber = "+4790000001", Password = "secret2" }.LogIn);
            await Fails<LogInResponse>("missing_password", new LogInModel { PhoneNumber = "+4790000001" }.LogIn);
        }

        [Fact]
        public async Task FacebookLogIn()
        {
            var session = new Session();
            var response = await session.LogIn(null, null, "fb-token-anna");
            Assert.True(response.Accounts.Facebook);
            await Fails<LogInResponse>("incorrect_access_token", new LogInModel { AccessToken = "fb-token-unknown" }.LogIn);
        }

        [Fact]
        public async Task StaleTicketLeadsToAFreshLogInAndTheCallGoesThrough()
        {
            var session = new Session { Phone = "+4790000001", Password = "secret1", Token = "stale-ticket" };
            var settings = await Ok<SettingsModel>(SettingsModel.GetPrivacySettings);
            Assert.NotEmpty(settings.Brands);
            Assert.NotEqual("stale-ticket", session.Token);
            Assert.True(Store.Tickets.ContainsKey(session.Token));
        }

        [Fact]
        public async Task ForgedTicketWithoutStoredCredentialsIsRefused()
        {
            new Session { Token = "forged" };
            var answer = await Answer<SettingsModel>(SettingsModel.GetPrivacySettings);
            Assert.False(answer.IsSuccess);
        }

        [Fact]
        public async Task ResetForgottenPassword()
        {
            var session = new Session();
            await session.SignUp();
            var reset = new ResetPasswordModel { PhoneNumber = session.Phone };
            await Ok<BaseResponse>(reset.GetPin);
            await Fails<BaseResponse>("sms_send_limit_reached", reset.GetPin);
            var pin = Store.Pins[session.Phone].Pin;
            await Fails<BaseResponse>("wrong_pin", new PinVerificationModel { PhoneNumber = session.Phone, Pin = pin == "1111" ? "2222" : "1111" }.Verify);
            await Ok<BaseResponse>(new PinVerificationModel { PhoneNumber = session.Phone, Pin = pin }.Verify);
            reset.Pin = pin;
            reset.NewPassword = "newpass1";
            Assert.NotNull((await Ok<LogInResponse>(reset.Reset)).Token);
            await session.LogIn(session.Phone, "newpass1");
        }

        [Fact]
        public async Task ChangePassword()
        {
            var tablet = new Session();
            await tablet.SignUp();
            var session = new Session();
            await session.LogIn(tablet.Phone, tablet.Password);
            await Fails<LogInResponse>("wrong_old_password", new ChangePasswordModel { Password = "nope1", NewPassword = "changed1" }.Change);
            await Ok<LogInResponse>(new ChangePasswordModel { Password = "pass123", NewPassword = "changed1" }.Change);
            await Ok<SettingsModel>(SettingsModel.GetPrivacySettings);
            await session.LogIn(session.Phone, "changed1");

            tablet.Use();
            await Fails<SettingsModel>("session_revoked", SettingsModel.GetPrivacySettings);
        }

        [Fact]
        public async Task FacebookAccountLinksAPhone()
        {
            var session = new Session();
            await session.LogIn(null, null, "fb-token-ben");
            var phone = "+47" + Random.Shared.Next(10000000, 99999999);
            Assert.True((await new AccountsMergeModel { PhoneNumber = phone, Password = "linked1" }.MergeAsync()).IsSuccess);
            var logIn = await session.LogIn(phone, "linked1");
            Assert.True(logIn.Accounts.Facebook && logIn.Accounts.PhoneNumber);
            await Fails<BaseResponse>("cannot_merge_two_phone_accounts", new AccountsMergeModel { PhoneNumber = "+4790000001", Password = "secret1" }.Merge);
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
            Assert.Equal(session.Phone, profile.PhoneNumber);
        }

        [Fact]
        public async Task PrivacySettingsAreSaved()
        {
            var session = new Session();
            await session.SignUp();
            var settings = (await Ok<SettingsModel>(SettingsModel.GetPrivacySettings)).Clone();
            settings.IsEnabled = false;
            settings.Brands[0].IsOffer = false;
            await Ok<BaseResponse>(settings.Save);
            var saved = await Ok<SettingsModel>(SettingsModel.GetPrivacySettings);
            Assert.False(saved.IsEnabled);
            Assert.False(saved.Brands[0].IsOffer);
            Assert.True(saved.Brands[1].IsOffer);
        }

        [Fact]
        public async Task PushRegistration()
        {
            var session = new Session();
            await Ok<BaseResponse>(new NotificationModel(PushAction.Subscribe, "push-42").Register);
            Assert.Equal("push-42", (string)Store.Devices[session.Device.UniqueId]["push"]["push_id"]);
        }

        [Fact]
        public async Task BrandAmbassadorActivation()
        {
            var session = new Session();
            await session.SignUp();
            Assert.Equal("activation_code_not_found", (await new BrandAmbModel { ActivationCode = "BA-9999" }.ActivateAgentAsync()).Reason);
            Assert.True((await new BrandAmbModel { ActivationCode = "BA-1001" }.ActivateAgentAsync()).IsSuccess);
            Assert.True((await ProfileResponse.GetAsync()).UserIsAmbassador);
        }
    }
}
