// Stands in for the Xamarin.Facebook SDK (Xamarin.Facebook, .Login, .AppEvents): the sign-in signs in the user the
// device names (FacebookDevice.SignedInUserToken, a token the server replacement knows), else it reports a cancel.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Facebook
{
    /// <summary>The Facebook account signed in on the device; null means the person cancels the sign-in.</summary>
    public static class FacebookDevice
    {
        public static string SignedInUserToken { get; set; }
    }

    public static class FacebookSdk
    {
        internal static ISharedPreferences sStore;

        /// <summary>Reads back the signed-in token kept in the app's preferences, as the SDK does.</summary>
        public static void SdkInitialize(Context applicationContext)
        {
            sStore = applicationContext.GetSharedPreferences("com.facebook.AccessTokenManager.SharedPreferences", FileCreationMode.Private);
            string token = sStore.GetString("token", null);
            AccessToken.sCurrent = token == null ? null : new AccessToken(token);
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal static AccessToken sCurrent;
        public AccessToken(string token) { Token = token; }
        public string Token { get; }
        public static AccessToken CurrentAccessToken
        {
            get { return sCurrent; }
            set
            {
                sCurrent = value;
                var editor = FacebookSdk.sStore?.Edit();
                (value == null ? editor?.Remove("token") : editor?.PutString("token", value.Token))?.Commit();
            }
        }
    }

    public class FacebookException : Java.Lang.RuntimeException { }

    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() { return new CallbackManager(); }

        /// <summary>The sign-in answers through the registered callback, so no activity result is left for it.</summary>
        sealed class CallbackManager : Java.Lang.Object, ICallbackManager
        {
            public bool OnActivityResult(int requestCode, int resultCode, Intent data) { return false; }
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        public LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        IFacebookCallback mCallback;
        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) { mCallback = callback; }

        /// <summary>Answers later on the UI thread, as the sign-in screen would: the device's user, else a cancel.</summary>
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                string token = FacebookDevice.SignedInUserToken;
                if (string.IsNullOrEmpty(token))
                {
                    mCallback?.OnCancel();
                    return;
                }
                AccessToken.CurrentAccessToken = new AccessToken(token);
                mCallback?.OnSuccess(new LoginResult(AccessToken.CurrentAccessToken));
            });
        }

        public void LogOut() { AccessToken.CurrentAccessToken = null; }
    }
}

namespace Xamarin.Facebook.AppEvents
{
    public static class AppEventsLogger
    {
        public static void ActivateApp(Application application) { }
    }
}
