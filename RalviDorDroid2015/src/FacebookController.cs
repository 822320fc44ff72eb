using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Runs the Facebook sign-in and hands its outcome to the given callbacks.
	/// </summary>
	public class FacebookController : Java.Lang.Object, IFacebookCallback
	{
		readonly ICallbackManager mCallbackManager = CallbackManagerFactory.Create();
		Action<LoginResult> mSuccess;
		Action<FacebookException> mError;
		Action mCancel;

		public void Login(Activity activity, Action<LoginResult> success, Action<FacebookException> error, Action cancel)
		{
			mSuccess = success;
			mError = error;
			mCancel = cancel;
			LoginManager.Instance.RegisterCallback(mCallbackManager, this);
			LoginManager.Instance.LogInWithReadPermissions(activity, new List<string> { "public_profile" });
		}

		/// <summary>
		/// Passes the sign-in screen's result to the SDK, which then calls back.
		/// </summary>
		public void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			mCallbackManager.OnActivityResult(requestCode, resultCode, data);
		}

		public static void Logout()
		{
			LoginManager.Instance.LogOut();
		}

		public void OnSuccess(Java.Lang.Object result)
		{
			mSuccess((LoginResult)result);
		}

		public void OnCancel()
		{
			mCancel();
		}

		public void OnError(FacebookException error)
		{
			mError(error);
		}
	}
}
