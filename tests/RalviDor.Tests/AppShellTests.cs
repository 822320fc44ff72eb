/*
 * Drives the Android app through the simulated Phone: Start launches it, Tap, Type and Press act
 * on views by id or text, and Screen, Dialog, Shown and Text read the result back. Network
 * failures are forced by swapping HttpClientFactory.Get through Offline or RequestsFail. The swap
 * is always undone in a finally by App.InitializeRestClient, so the assertions and later tests run
 * with a working client. Guest, sign-up, log-in, Facebook, password and settings flows are
 * covered, and every test ends with a check that the device recorded no crash.
 */
using System;
using System.Threading;
using AndroidHost;
using RalviDor.Core;
using Xamarin.Facebook;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    /// <summary>
    /// Classes in the "phone" collection never run in parallel under xUnit, since they share one
    /// device and one app.
    /// </summary>
    [Collection("phone")]
    public class AppShellTests : IDisposable
    {
        /// <summary>
        /// xUnit creates and disposes an instance for each test, so this check runs after every
        /// test in the class.
        /// </summary>
        public void Dispose() => Assert.Empty(Device.Crashes);

        /// <summary>
        /// Requests find no server until the next InitializeRestClient; returns how many were made.
        /// </summary>
        static Func<int> Offline()
        {
            // The factory in place is captured so each client is still built by it, and only the
            // base URL is changed afterwards.
            var get = HttpClientFactory.Get;
            int requests = 0;
            HttpClientFactory.Get = () =>
            {
                // Interlocked keeps the count right if clients are requested from threads other
                // than the test's.
                Interlocked.Increment(ref requests);
                var client = get();
                client.BaseUrl = new Uri("http://127.0.0.1:9/mapi/v425");
                return client;
            };
            // The returned closure reads the counter live, so calling it later gives the count up
            // to that moment.
            return () => requests;
        }

        static void FacebookSignIn(string token, string button)
        {
            FacebookDevice.SignedInUserToken = token;
            try { Tap(button); }
            finally { FacebookDevice.SignedInUserToken = null; }
        }

        [Fact]
        public void StartsAsAGuestOnTheHomeTab()
        {
            Start();
            Assert.Equal("MainActivity", Screen);
            // The tab id is passed as the failure message, so a missing tab is named.
            foreach (var tab in new[] { "tab_purchases", "tab_live_chat", "tab_ralvidor", "tab_rewards", "tab_settings" })
                Assert.True(Shown(tab), tab);
            Tap("tab_settings");
            Assert.True(Shown("login_btn"));
            Assert.True(Shown("signup_btn"));
            // A guest sees no pushSettings, and the notification test finds it once signed in.
            Assert.False(Shown("pushSettings"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void SignUpThenLogIn()
        {
            Start();
            // SignUp returns the phone it used, and after the dialog is dismissed the log-in field
            // is prefilled with it. Spaces are removed before comparing, since the field shows the
            // number formatted.
            var phone = SignUp();
            Assert.Contains("Your account is created", Dialog);
            Press();
            Assert.Equal("LoginActivity", Screen);
            Assert.Equal(phone, Text("ask_phone").Replace(" ", ""));
            Type("ask_password", "pass123");
            Tap("login_button");
            Assert.True(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
            Device.Menu("actionSettings");
            // Wait lets the menu navigation finish before the settings views are queried.
            Device.Wait();
            Assert.True(Shown("logout_btn"));
        }

        [Fact]
        public void SignUpIsRefusedForMismatchedPasswordsAndARefusedPhone()
        {
            Start();
            // The two arguments are the password and its repeat, and these differ in the last
            // digit.
            SignUp("pass123", "pass124");
            Assert.Contains("Passwords do not match", Dialog);
            Press();
            Type("PasswordRepeat", "pass123");
            // The host refuses this phone, so the app reports the failure and stays on
            // RegisterActivity without logging in.
            Type("Phone", "+4790000666");
            Tap("Register");
            Assert.Contains("Authentication failed", Dialog);
            Press();
            Assert.Equal("RegisterActivity", Screen);
            Assert.False(App.IsLogged);
            // The request counter is not needed here; only the offline client is.
            Offline();
            try { Tap("Register"); }
            finally { App.InitializeRestClient(); }
            Assert.Contains("Cannot connect to the server.", Dialog);
            // After the connection failure the progress dialog must already be gone.
            Assert.DoesNotContain("dialog: progress", Device.Show());
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsMessage()
        {
            Start();
            LogIn("+4790000001", "wrong-one");
            Assert.Contains("Incorrect phone", Dialog);
            Press();
            Assert.False(App.IsLogged);
        }

        [Fact]
        public void ForgottenPasswordIsResetWithTheSmsPin()
        {
            Start();
            var phone = SignUp();
            Press();
            // The first request opens the reset screen. Going back and asking again brings no
            // dialog and the same screen.
            Tap("resend_pin");
            Assert.Equal("ResetPasswordActivity", Screen);
            Back();
            Tap("resend_pin");
            Assert.Null(Dialog);
            Assert.Equal("ResetPasswordActivity", Screen);
            // The real PIN is read from the host. The wrong one is chosen to differ from it
            // whichever of the two it is.
            var pin = TestHost.Store.Pins[phone].Pin;
            Type("Pin", pin == "1111" ? "2222" : "1111");
            Tap("ApprovePin");
            Assert.Contains("Invalid PIN", Dialog);
            Press();
            Type("Pin", pin);
            Tap("ApprovePin");
            Type("new_password", "fresh12");
            Type("confirm_password", "fresh12");
            Tap("set_password_btn");
            Assert.Contains("password is changed", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            Assert.True(App.IsLogged);
            Tap("tab_settings");
            Tap("logout_btn");
            // The reset leaves the app logged in, and logging out and back in with the new
            // password shows it was stored.
            LogIn(phone, "fresh12");
            Assert.True(App.IsLogged);
        }

        [Fact]
        public void FacebookLogInThenLinkAPhone()
        {
            Start();
            Tap("tab_settings");
            FacebookSignIn("fb-token-cara", "facebook_login_btn");
            Assert.True(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
            Tap("tab_settings");
            // An account that came from Facebook is already linked, so only the phone link is
            // offered.
            Assert.False(Shown("link_facebook_btn"));
            Tap("link_phone_btn");
            Assert.Equal("LoginActivity", Screen);
            Type("ask_phone", "+4790000001");
            Type("ask_password", "nope1");
            // Linking a known phone with a wrong password is refused like a log in.
            Tap("login_button");
            Assert.Contains("Incorrect phone", Dialog);
            Press();
            // Next's upper bound is exclusive, so the phone always has eight digits after +47,
            // from 10000000 to 99999998.
            var phone = "+47" + Random.Shared.Next(10000000, 99999999);
            Type("ask_phone", phone);
            Type("ask_password", "linked1");
            Tap("login_button");
            Assert.Equal("MainActivity", Screen);
            Assert.False(Shown("link_phone_btn"));
            // After linking, settings shows the phone and no longer offers the link.
            Assert.Equal(phone, Text("registered_phone"));
            Tap("logout_btn");
            LogIn(phone, "linked1");
            Assert.True(App.IsLogged);
        }

        [Fact]
        public void FacebookSignInCancelledOrRefusedLeavesAGuest()
        {
            Start();
            Tap("tab_settings");
            // No token is set, which acts as a cancelled sign-in: no dialog and still a guest.
            Tap("facebook_login_btn");
            Assert.Null(Dialog);
            FacebookSignIn("fb-token-unknown", "facebook_login_btn");
            Assert.Contains("Facebook sign-in failed", Dialog);
            Press();
            Assert.False(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
            Assert.True(Shown("login_btn"));
            // The failing requests only change the message. The app stays on MainActivity as a
            // guest.
            RequestsFail();
            try { FacebookSignIn("fb-token-anna", "facebook_login_btn"); }
            finally { App.InitializeRestClient(); }
            Assert.Contains("Cannot connect to the server.", Dialog);
            Press();
            Assert.False(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
        }

        [Fact]
        public void ChangeThePasswordInSettings()
        {
            Start();
            var phone = SignUpAndLogIn();
            Tap("tab_settings");
            Type("old_password", "pass123");
            // The new password equals the old one, which is refused before length is checked.
            Type("new_password", "pass123");
            Type("confirm_password", "pass123");
            Tap("change_password_btn");
            Assert.Contains("must differ from the current one", Dialog);
            Press();
            // "abc" has 3 characters, two short of the 5 required.
            Type("new_password", "abc");
            Tap("change_password_btn");
            Assert.Contains("at least 5 characters", Dialog);
            Press();
            Type("new_password", "changed1");
            Type("confirm_password", "changed1");
            Tap("change_password_btn");
            Assert.Contains("Your password is changed.", Dialog);
            Press();
            Tap("logout_btn");
            LogIn(phone, "changed1");
            Assert.True(App.IsLogged);
        }

        [Fact]
        public void PhoneAccountLinksFacebook()
        {
            Start();
            SignUpAndLogIn();
            Tap("tab_settings");
            Tap("link_facebook_btn");
            // Without a token the link does not happen and the button stays.
            Assert.True(Shown("link_facebook_btn"));
            RequestsFail();
            // A link whose request fails keeps the button, and the retry with the client restored
            // succeeds.
            try { FacebookSignIn("fb-token-dag", "link_facebook_btn"); }
            finally { App.InitializeRestClient(); }
            Assert.Contains("Cannot connect to the server.", Dialog);
            Press();
            Assert.True(Shown("link_facebook_btn"));
            FacebookSignIn("fb-token-dag", "link_facebook_btn");
            Assert.Equal("MainActivity", Screen);
            Assert.False(Shown("link_facebook_btn"));
            Assert.Null(Dialog);
        }

        [Fact]
        public void PointsAreNotAskedForAgainAndAgainWithoutAnAnswer()
        {
            Start();
            SignUpAndLogIn();
            // While offline, opening rewards may ask for points a few times, but the count must
            // stay between 1 and 10.
            var requests = Offline();
            try { Tap("tab_rewards"); }
            finally { App.InitializeRestClient(); }
            Assert.InRange(requests(), 1, 10);
        }

        [Fact]
        public void AboutUsAndHowItWorks()
        {
            Start();
            Tap("tab_settings");
            Tap("aboutUsBtn");
            Assert.Equal("AboutUsActivity", Screen);
            Assert.NotEmpty(Text("info_text"));
            Back();
            Tap("howItWorksBtn");
            Assert.Equal("HowItWorksActivity", Screen);
            Assert.NotEmpty(Text("info_text"));
        }

        [Fact]
        public void NotificationSettingsAreSavedAndReadBack()
        {
            Start();
            SignUpAndLogIn();
            Tap("tab_settings");
            Tap("pushSettings");
            Assert.Equal("NotificationSettingsActivity", Screen);
            // Notifications start enabled. Unchecking it and brand_offers, then saving, must read
            // back unchanged, while brand_info, which was never touched, stays checked.
            Assert.True(Device.Find<Android.Widget.CheckBox>("notifications_enabled").Checked);
            Tap("notifications_enabled");
            Tap("brand_offers");
            Tap("save_notifications");
            Assert.Contains("settings are saved", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            Tap("pushSettings");
            Assert.False(Device.Find<Android.Widget.CheckBox>("notifications_enabled").Checked);
            Assert.False(Device.Find<Android.Widget.CheckBox>("brand_offers").Checked);
            Assert.True(Device.Find<Android.Widget.CheckBox>("brand_info").Checked);
        }

        [Fact]
        public void WeWorkWithListsTheBrands()
        {
            Start();
            Device.Menu("we_work_with");
            Device.Wait();
            Assert.Equal("WeWorkWithActivity", Screen);
            Assert.True(Shown("Nordic Pure"));
            Assert.True(Shown("Alpen Craft"));
        }
    }
}
