/*
 * One screen serves two flows, chosen by the request_code extra: signing in with phone and
 * password, or linking a phone account. Input is stripped to raw digits and checked locally before
 * any request is sent. Each server callback switches to the UI thread and hides the progress
 * dialog, then either stores the session in Settings or shows a localized alert. In login mode a
 * second button requests a PIN by SMS and moves on to ResetPasswordActivity.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using AuthenticateDb;

namespace RalviDor.Droid2015
{
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra read in OnCreate. A missing extra means RequestLogin, and any value other
        /// than RequestLogin runs the link flow.
        /// </summary>
        public const string RequestKey = "request_code";
        public const int RequestLogin = 10;
        public const int RequestLink = 11;

        private TextInputLayout mPhone;

        private TextInputLayout mPassword;

        private int mRequestCode;

        private int TitleId
        {
            get { return mRequestCode == RequestLogin ? Resource.String.login_title : Resource.String.link_title; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login_activity);
            // Must be read before InitToolbar and InitLayout, because both branch on the mode
            // through TitleId.
            mRequestCode = Intent.GetIntExtra(RequestKey, RequestLogin);
            InitToolbar();
            InitLayout();
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetTitle(TitleId);
        }

        private void InitLayout()
        {
            mPhone = FindViewById<TextInputLayout>(Resource.Id.ask_phone);
            // The formatter inserts separators while the user types, so every read of this field
            // below goes through RawPhone.
            mPhone.EditText.AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
            mPassword = FindViewById<TextInputLayout>(Resource.Id.ask_password);

            View loginButton = FindViewById(Resource.Id.login_button);
            if (mRequestCode == RequestLogin)
            {
                loginButton.Click += Login;
                FindViewById(Resource.Id.resend_pin).Click += SendPin;
            }
            else
            {
                ((Button) loginButton).SetText(Resource.String.link_title);
                // Link mode swaps in a different click handler, and LinkPhone reuses LoginError
                // for its failures.
                loginButton.Click += LinkPhone;
                // Invisible rather than Gone, so the hidden PIN button still keeps its space in
                // the layout.
                FindViewById(Resource.Id.resend_pin).Visibility = ViewStates.Invisible;
            }

            string phone = Settings.PhoneNumber;
            // if user had previously resend pin code - don't override typed phone number
            if (string.IsNullOrEmpty(phone))
            {
                string phoneCode = AitApplication.PhoneFormat;
                // if service still not allow to connect - no phone code received - don't try to set it
                if (!string.IsNullOrEmpty(phoneCode))
                {
                    mPhone.Hint = string.Format("{0} {1}", Resources.GetString(Resource.String.phone), phoneCode);
                    // The hint shows the expected format while the field is prefilled with the
                    // phone code.
                    mPhone.EditText.Text = AitApplication.PhoneCode;
                }
            }
            else
            {
                mPhone.EditText.Text = phone;
                // The phone field is already filled, so focus moves straight to the password.
                mPassword.RequestFocus();
            }
        }

        private void Login(object sender, System.EventArgs e)
        {
            LogInModel model = new LogInModel {PhoneNumber = mPhone.EditText.RawPhone(), Password = mPassword.EditText.Text};
            ValidationError error;
            if (model.IsValid(out error))
            {
                ShowProgressDialog();
                // Both callbacks marshal back with RunOnUiThread before they touch views or the
                // dialog.
                model.LogIn(LoginSuccess, LoginError);
            }
            else
                Alert(Resource.String.login_title, error.GetLocalizableErrorMessage());
        }

        private void LoginSuccess(LogInResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // Password, raw phone and token are saved together. The password and phone are
                // read from the fields again at callback time.
                Settings.Password = mPassword.EditText.Text;
                Settings.PhoneNumber = mPhone.EditText.RawPhone();
                Settings.Token = response.Token;
                Settings.UpdateAccounts(response.Accounts);
                // Participant data is stored only for mobile-logistic users. For other users the
                // earlier values in Settings are left unchanged.
                if (response.IsMobileLogisticUser)
                {
                    Settings.ParticipantId = response.ParticipantId;
                    Settings.ParticipantTypes = response.ParticipantTypes;
                }
                SystemRewardsModel.GetAndStoreToDb();
                StartNewTask(typeof(MainActivity));
            });
        }

        private void LoginError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // TitleId picks the alert title for whichever flow failed, because LinkPhone
                // reports its errors here too.
                Alert(TitleId, response.GetLocalizableErrorMessage());
            });
        }

        private void SendPin(object sender, System.EventArgs e)
        {
            ResetPasswordModel model = new ResetPasswordModel {PhoneNumber = mPhone.EditText.RawPhone()};
            ValidationError error;
            // Only the phone is checked; the password field plays no part in a PIN request.
            if (model.PhoneIsValid(out error))
            {
                ShowProgressDialog();
                model.GetPin(SendPinSuccess, SendPinError);
            }
            else
                Alert(Resource.String.rp_error_title, error.GetLocalizableErrorMessage());
        }

        private void SendPinSuccess(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // SmsSent records that a PIN has gone out, and SendPinError relies on it.
                Settings.SmsSent = true;
                Settings.PhoneNumber = mPhone.EditText.RawPhone();
                StartActivity(typeof (ResetPasswordActivity));
            });
        }

        private void SendPinError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // If a PIN was already sent and the server now refuses on the send limit, the
                // number is saved and the reset screen opens instead of an alert.
                if (Settings.SmsSent && response.AitError == AitResponseError.SmsSendLimitReached)
                {
                    Settings.PhoneNumber = mPhone.EditText.RawPhone();
                    StartActivity(typeof (ResetPasswordActivity));
                }
                else
                    Alert(Resource.String.rp_error_title, response.GetLocalizableErrorMessage(this));
            });
        }

        private void LinkPhone(object sender, System.EventArgs e)
        {
            AccountsMergeModel model = new AccountsMergeModel {PhoneNumber = mPhone.EditText.RawPhone(), Password = mPassword.EditText.Text};
            ValidationError error;
            if (model.IsValid(out error))
            {
                ShowProgressDialog();
                model.Merge(LinkPhoneSuccess, LoginError);
            }
            else
                Alert(Resource.String.link_title, error.GetLocalizableErrorMessage());
        }

        private void LinkPhoneSuccess(BaseResponse response)
        {
            // Cached data is dropped on the callback's thread, outside RunOnUiThread.
            DropCachedData();
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // Result.Ok tells the starting activity that the link succeeded. The link is
                // recorded in Settings before Finish.
                SetResult(Result.Ok);
                Settings.SetUserLinked(AccountType.Phone);
                Finish();
            });
        }
	}
}
