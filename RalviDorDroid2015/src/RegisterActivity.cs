/*
 * Registration screen that reads phone, password, confirmation and names from text inputs, checks
 * them locally and submits them asynchronously. A failed local check shows the validation error.
 * Otherwise a progress dialog stays up while RegisterAsync runs, and RegisterSuccess then sorts
 * the result. A null response means a connection problem, and a message or authentication error
 * means a registration failure. Anything else counts as success: the phone number is saved and a
 * registration event logged. Once the activation alert is dismissed, the token is stored and the
 * action log posted in the background while LoginActivity starts.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    [Activity]
    public class RegisterActivity : BaseActivity
    {
        private TextInputLayout mPhone;
        private TextInputLayout mPassword;
        private TextInputLayout mPasswordRepeat;
        private TextInputLayout mName;
        private TextInputLayout mSurname;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Register);
            InitToolbar();
            InitLayout();
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.error_register);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public void InitLayout()
        {
            mPhone = FindViewById<TextInputLayout>(Resource.Id.Phone);
            // The watcher formats the number as it is typed. The model and Settings both take the
            // value through RawPhone() rather than the displayed Text.
            mPhone.EditText.AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
            mPassword = FindViewById<TextInputLayout>(Resource.Id.Password);
            mPasswordRepeat = FindViewById<TextInputLayout>(Resource.Id.PasswordRepeat);
            mName = FindViewById<TextInputLayout>(Resource.Id.Name);
            mSurname = FindViewById<TextInputLayout>(Resource.Id.Surname);
            FindViewById(Resource.Id.Register).Click += Register;
            var phoneFormat = AitApplication.PhoneFormat;
            // With a phone format, the hint shows the localized label followed by the format, and
            // the field is prefilled with the phone code. With no format, the layout's own hint
            // and an empty field remain.
            if (!string.IsNullOrEmpty(phoneFormat))
            {
                mPhone.Hint = string.Format("{0} {1}", Resources.GetString(Resource.String.number), phoneFormat);
                mPhone.EditText.Text = AitApplication.PhoneCode;
            }
        }

        private RegistrationModel GetRegistrationModel()
        {
            return new RegistrationModel()
            {
                PhoneNumber = mPhone.EditText.RawPhone(),
                Password = mPassword.EditText.Text,
                ConfirmPassword = mPasswordRepeat.EditText.Text,
                FirstName = mName.EditText.Text,
                LastName = mSurname.EditText.Text,
            };
        }

        private async void Register(object sender, EventArgs e)
        {
            var registrationModel = GetRegistrationModel();
            // The flag is set before IsValid, so validation runs with names treated as optional.
            registrationModel.NameIsOptional = true;
            ValidationError error;

            if (registrationModel.IsValid(out error))
            {
                ShowProgressDialog();
                // The progress dialog stays up until RegisterSuccess hides it.
                var response = await registrationModel.RegisterAsync();
                RegisterSuccess(response);
            }
            else
            {
                Alert(Resource.String.error_register, ErrorHelper.GetLocalizableErrorMessage(error));
            }
        }

        private void RegisterSuccess(LogInResponse response)
        {
            // The time is stamped before the response is inspected, so it is updated for null and
            // failed responses too.
            Settings.LastSessionTicketTime = DateTime.UtcNow.ToString();
            if (response != null)
            {
                RunOnUiThread(() =>
                {
                    HideProgressDialog();

                    // A non-blank Message counts as failure whatever AitError holds, and an
                    // authentication error counts as failure even with no message.
                    if (!string.IsNullOrWhiteSpace(response.Message) || response.AitError == AitResponseError.AuthenticationError)
                    {
                        Alert(Resource.String.error_register, response.GetLocalizableErrorMessage());
                    }
                    else
                    {
                        Settings.PhoneNumber = mPhone.EditText.RawPhone();
                        ActionHelper.LogWithRewardEvent(ApplicationContext, UserActionType.UserRegistration, null);
                        Alert(Resource.String.title_done, Resource.String.message_account_activation, delegate
                        {
                            // The token is stored and the log posted on a pool thread, so
                            // StartActivity does not wait for them. StartNew only launches the
                            // async lambda, so nothing here observes the post's completion or
                            // exceptions.
                            Task.Factory.StartNew(async () =>
                            {
                                await SendActionLog(response.Token);
                            });

                            StartActivity(typeof(LoginActivity));
                        });
                    }
                });
            }
            else
            {
                HideProgressDialog();
                Alert(Resource.String.error_register, Resource.String.error_connection_problem);
            }
        }

        private async Task SendActionLog(string token)
        {
            // The token is written to Settings first, and only then is the action-log post
            // awaited.
            Settings.Token = token;
            await UserAction.PostAsync();
        }
    }
}
