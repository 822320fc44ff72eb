/*
 * Runs the second half of a forgotten-password reset. The PIN step is placed in the content area
 * first. Once OnPinApproved receives the PIN, that area is hidden and the new-password form is
 * shown. SetPassword validates the phone number, the PIN and both passwords together, then sends
 * the reset. On success it stores the new credentials and session in Settings and refreshes the
 * system rewards. After the user dismisses the confirmation, it starts MainActivity as a new task.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Forgotten password, after LoginActivity sent the PIN: the user enters the PIN, then sets a
	/// new password and is signed in with it.
	/// </summary>
	[Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
	public class ResetPasswordActivity : BaseActivity, IResetPasswordEvents
	{
		TextInputLayout mNewPassword;
		TextInputLayout mConfirmPassword;
		/// <summary>
		/// Null until OnPinApproved runs; SetPassword sends whatever value is here.
		/// </summary>
		string mPin;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.reset_password);
			InitToolbar();
			SupportActionBar.SetTitle(Resource.String.rp_error_title);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			mNewPassword = FindViewById<TextInputLayout>(Resource.Id.new_password);
			mConfirmPassword = FindViewById<TextInputLayout>(Resource.Id.confirm_password);
			FindViewById(Resource.Id.set_password_btn).Click += (sender, e) => SetPassword();
			SupportFragmentManager.BeginTransaction().Replace(Resource.Id.reset_password_content, EnterPinFragment.Instance()).Commit();
		}

		public void OnPinApproved(string pinValue)
		{
			mPin = pinValue;
			FindViewById(Resource.Id.reset_password_content).Visibility = ViewStates.Gone;
			FindViewById(Resource.Id.new_password_form).Visibility = ViewStates.Visible;
		}

		void SetPassword()
		{
			var model = new ResetPasswordModel
			{
				PhoneNumber = Settings.PhoneNumber,
				Pin = mPin,
				NewPassword = mNewPassword.EditText.Text,
				ConfirmNewPassword = mConfirmPassword.EditText.Text
			};
			ValidationError error;
			if (!model.IsValid(out error))
			{
				Alert(Resource.String.rp_error_title, error.GetLocalizableErrorMessage());
				return;
			}
			ShowProgressDialog();
			model.Reset(response => RunOnUiThread(() =>
			{
				HideProgressDialog();
				Settings.Password = model.NewPassword;
				Settings.Token = response.Token;
				// Set false once the reset succeeds, so no reset PIN counts as outstanding any
				// more.
				Settings.SmsSent = false;
				Settings.UpdateAccounts(response.Accounts);
				// Participant data is stored only for mobile logistic users;
				// Settings.IsMobileLogisticUser treats a non-zero ParticipantId as one.
				if (response.IsMobileLogisticUser)
				{
					Settings.ParticipantId = response.ParticipantId;
					Settings.ParticipantTypes = response.ParticipantTypes;
				}
				SystemRewardsModel.GetAndStoreToDb();
				Alert(Resource.String.rp_error_title, Resource.String.password_changed, (sender, e) => StartNewTask(typeof(MainActivity)));
			}), response =>
			{
				HideProgressDialog();
				Alert(Resource.String.rp_error_title, response.GetLocalizableErrorMessage(this));
			});
		}
	}
}
