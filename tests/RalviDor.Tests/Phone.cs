using System;
using System.IO;
using System.Linq;
using AndroidHost;
using com.ait.ralvidor;
using RalviDor.Droid2015;
using Xunit;

namespace RalviDor.Tests
{
    /// <summary>
    /// The app on the device stand-in, driven as a person does: one device for the test run (as on
    /// a phone, one app process), started again for each test.
    /// </summary>
    public static class Phone
    {
        static Phone()
        {
            Device.Boot(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "device"), typeof(MainActivity).Assembly);
        }

        public static AitApplication App => (AitApplication)Device.App;

        /// <summary>
        /// Starts the app from the launcher; signs out whoever the last test left signed in.
        /// </summary>
        public static void Start()
        {
            App.InitializeRestClient();
            Device.Launch();
            Device.Wait();
            if (App.IsLogged)
            {
                Device.Ui(() => ((BaseActivity)Device.Current).Logout());
                Device.Wait();
            }
            Device.Toasts.Clear();
            Device.Crashes.Clear();
        }

        /// <summary>
        /// The scanner stays behind its licence check: the decoded code enters the home tab as the
        /// scan path hands it over.
        /// </summary>
        public static void Scan(string code)
        {
            Device.Ui(() =>
            {
                var main = (MainActivity)Device.Current;
                var home = main.SupportFragmentManager.Fragments.OfType<RalvidorFragment>().First();
                main.ShowProgressDialog();
                App.LastBarcode = code;
                RalvidorFragment.mScannedCode = code;
                home.Authenticate(code);
            });
            Device.Wait();
        }

        /// <summary>
        /// Requests fail with an exception until the next InitializeRestClient.
        /// </summary>
        public static void RequestsFail() => RalviDor.Core.HttpClientFactory.Get = () => throw new System.Net.Http.HttpRequestException("Network is unreachable");

        public static void Tap(string id) { Device.Tap(id); Device.Wait(); }

        public static void Type(string id, string text) => Device.Type(id, text);

        public static string Text(string id) => Device.Text(id);

        public static string Screen => Device.Current.GetType().Name;

        public static string Dialog => Device.Dialog?.Describe();

        public static void Press(bool positive = true) { Device.Press(positive); Device.Wait(); }

        public static void Back() { Device.Back(); Device.Wait(); }

        public static void Row(string list, int position) { Device.Item(list, position); Device.Wait(); }

        public static bool Shown(string id)
        {
            try { return Device.Find(id).Visibility == Android.Views.ViewStates.Visible; }
            catch (DeviceException) { return false; }
        }

        /// <summary>
        /// Logs in from the Settings tab's log-in screen.
        /// </summary>
        public static void LogIn(string phone, string password)
        {
            Tap("tab_settings");
            Tap("login_btn");
            Type("ask_phone", phone);
            Type("ask_password", password);
            Tap("login_button");
        }

        /// <summary>
        /// Signs up a new phone from the Settings tab; the app then asks to log in.
        /// </summary>
        public static string SignUp(string password = "pass123", string repeat = null)
        {
            var phone = "+47" + Random.Shared.Next(10000000, 99999999);
            Tap("tab_settings");
            Tap("signup_btn");
            Type("Phone", phone);
            Type("Password", password);
            Type("PasswordRepeat", repeat ?? password);
            Type("Name", "Test");
            Type("Surname", "User");
            Tap("Register");
            return phone;
        }

        /// <summary>
        /// Signs up a new phone from the Settings tab (the sign-up earns 50 points) and logs in.
        /// </summary>
        public static string SignUpAndLogIn()
        {
            var phone = SignUp();
            Press();
            Type("ask_password", "pass123");
            Tap("login_button");
            Assert.True(App.IsLogged);
            return phone;
        }

        /// <summary>
        /// A fresh user who made the given scans on another phone, logged in on this one, on the
        /// home tab.
        /// </summary>
        public static Session SignedIn(params string[] scans)
        {
            var user = new Session();
            user.SignUp().Wait();
            foreach (var code in scans)
                user.Scan(code).Wait();
            Start();
            LogIn(user.Phone, user.Password);
            Tap("tab_ralvidor");
            return user;
        }

        /// <summary>
        /// Authenticates a product by its brand (the row in the brand list) and serial number from
        /// the home tab.
        /// </summary>
        public static void OpenProduct(int brand, string serialNumber)
        {
            Tap("enterBtn");
            Row("brandsList", brand);
            Type("serialNumber", serialNumber);
            Tap("authenticateBtn");
            Assert.Equal("ProductInfoActivity", Screen);
        }
    }
}
