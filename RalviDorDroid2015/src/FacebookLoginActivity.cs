/*
 * Runs a Facebook sign-in under a translucent theme. Depending on the int extra under RequestKey,
 * it either logs the user in with the returned access token or merges the Facebook account into
 * the current one. FacebookController drives the sign-in and is handed every activity result. Its
 * success callback chooses the login or link path, each of which calls the backend asynchronously
 * and returns to the UI thread to update Settings. The activity finishes with Result.Ok on success
 * and Result.Canceled on error or cancel; a failed backend call first shows an alert.
 */
using Android.App;
using Android.Content;
using Android.OS;
using RalviDor.Core;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace RalviDor.Droid2015
{
    [Activity(Theme = "@style/AppTheme.Translucent")]
    public class FacebookLoginActivity : BaseActivity
    {
        public const string RequestKey = "request_facebook_login";
        public const int RequestLogin = 12;
        public const int RequestLink = 13;

        FacebookController mFacebookController;

        int mRequestCode;

        /// <summary>
        /// The alert title is the login string for RequestLogin and the link string for any other
        /// request code.
        /// </summary>
        int TitleId 
        { 
            get
            {
                if (mRequestCode == RequestLogin)
                {
                    return Resource.String.facebook_login_title;
                }

                return Resource.String.facebook_link_title;
            } 
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mFacebookController = new FacebookController();
            mFacebookController.Login(this, OnLoginFacebookSuccess, OnLoginFacebookError, OnLoginFacebookCancel);

            // A missing extra defaults to RequestLogin.
            mRequestCode = Intent.GetIntExtra(RequestKey, RequestLogin);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Every result is passed to the controller with its request code, and the Result enum
            // is cast to its int value.
            mFacebookController.OnActivityResult(requestCode, (int)resultCode, data);
        }

        private void OnLoginFacebookSuccess(LoginResult loginResult)
        {
            // This is set before any backend call, so it is already false even if that call later
            // fails.
            Settings.GuestUser = false;
            var token = loginResult.AccessToken.Token;

            if (mRequestCode == RequestLogin)
            {
                LoginWithFacebookToken(token);
            }
            else
            {
                LinkFacebookAccount(token);
            }
        }

        private void OnLoginFacebookError(FacebookException error)
        {
            FinishWithNoResult();
        }

        private void OnLoginFacebookCancel()
        {
            FinishWithNoResult();
        }

        #region fb login

        private void LoginWithFacebookToken(string token)
        {
            ShowProgressDialog();

            // The continuation runs off the UI thread, so HandleFacebookToken switches back with
            // RunOnUiThread. A faulted call is handled as no response.
            new LogInModel { AccessToken = token }.LogInAsync().ContinueWith(task => HandleFacebookToken(task.IsFaulted ? null : task.Result));
        }

        private void HandleFacebookToken(LogInResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();

                // A null response stands for a faulted task and reaches FacebookTokenError
                // unchanged.
                if (response == null || !response.IsSuccess)
                {
                    FacebookTokenError(response);
                    return;
                }

                Settings.GuestUser = false;
                Settings.UpdateAccounts(response.Accounts);
                Settings.Token = response.Token;
                // Participant data is written only for mobile logistic users. Other users keep
                // whatever Settings already held.
                if (response.IsMobileLogisticUser)
                { 
                    Settings.ParticipantId = response.ParticipantId;
                    Settings.ParticipantTypes = response.ParticipantTypes;
                }

                // The rewards fetch is started before finishing, and FinishWithOkResult then logs
                // the RegisterFacebook action.
                SystemRewardsModel.GetAndStoreToDb();
                FinishWithOkResult();
            });
        }

        private void FacebookTokenError(BaseResponse response)
        {
            // The Facebook session is dropped before the alert, and the activity finishes only
            // from the alert's button handler.
            FacebookController.Logout();
            Alert(TitleId, response.GetLocalizableErrorMessage(), (sender, e) =>
            {
                FinishWithNoResult();
            });
        }

        #endregion

        #region fb link

        private void LinkFacebookAccount(string token)
        {
            ShowProgressDialog();

            // Follows the same faulted-as-null pattern as the login path.
            new AccountsMergeModel { FacebookToken = token }.MergeAsync().ContinueWith(task => HandleFacebookLink(task.IsFaulted ? null : task.Result));
        }

        private void HandleFacebookLink(BaseResponse response)
        {
            // Cached data is dropped on every link outcome, before the switch to the UI thread and
            // whether or not the merge succeeded.
            DropCachedData();

            RunOnUiThread(() =>
            {
                HideProgressDialog();

                if (response == null || !response.IsSuccess)
                {
                    FacebookTokenError(response);
                    return;
                }

                Settings.SetUserLinked(AccountType.Facebook);
                FinishWithOkResult();
            });
        }

        #endregion

        private void FinishWithOkResult()
        {
            // Both the login and the link success paths log RegisterFacebook before returning
            // Result.Ok.
            ActionHelper.LogWithRewardEvent(AitApplication, UserActionType.RegisterFacebook);

            SetResult(Result.Ok);
            Finish();
        }

        private void FinishWithNoResult()
        {
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
