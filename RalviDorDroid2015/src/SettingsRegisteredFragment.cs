/*
 * Drives the signed-in Settings screen. OnActivityCreated binds the fields and shows the stored
 * phone number. It hides the link buttons and the password form as the linked accounts require. It
 * then loads the profile from the service, which overrides the name and phone shown. Linking
 * starts the phone or Facebook login screen for a result, and any Ok result refreshes the accounts
 * and profile. Saving the profile and changing the password each validate locally, then show
 * progress. Each ends through Done or the handler made by Failed, and both of these hide the
 * progress dialog and alert.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The Settings tab's content for a signed-in user: profile name, password change, linking a
	/// phone or Facebook account, and logging out.
	/// </summary>
	public class SettingsRegisteredFragment : BaseFragment
	{
		TextInputLayout mName;
		TextInputLayout mOldPassword;
		TextInputLayout mNewPassword;
		TextInputLayout mConfirmPassword;
		/// <summary>
		/// Null until LoadProfile finishes; SaveProfile reads birthday and gender from it.
		/// </summary>
		ProfileResponse mProfile;

		public static SettingsRegisteredFragment Instance()
		{
			return new SettingsRegisteredFragment();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.settings_registered, container, false);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			mName = FindViewById<TextInputLayout>(Resource.Id.profile_name);
			mOldPassword = FindViewById<TextInputLayout>(Resource.Id.old_password);
			mNewPassword = FindViewById<TextInputLayout>(Resource.Id.new_password);
			mConfirmPassword = FindViewById<TextInputLayout>(Resource.Id.confirm_password);
			FindViewById<TextView>(Resource.Id.registered_phone).Text = Settings.PhoneNumber;
			FindViewById(Resource.Id.profile_save_btn).Click += SaveProfile;
			FindViewById(Resource.Id.change_password_btn).Click += ChangePassword;
			FindViewById(Resource.Id.link_phone_btn).Click += (sender, e) => StartActivityForResult(
				new Intent(Activity, typeof(LoginActivity)).PutExtra(LoginActivity.RequestKey, LoginActivity.RequestLink), LoginActivity.RequestLink);
			FindViewById(Resource.Id.link_facebook_btn).Click += (sender, e) => StartActivityForResult(
				new Intent(Activity, typeof(FacebookLoginActivity)).PutExtra(FacebookLoginActivity.RequestKey, FacebookLoginActivity.RequestLink), FacebookLoginActivity.RequestLink);
			FindViewById(Resource.Id.logout_btn).Click += (sender, e) => AitActivity.Logout();
			UpdateAccounts();
			LoadProfile();
		}

		public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			// Any Ok result triggers a refresh, whichever link request returned it.
			if (resultCode == Result.Ok)
			{
				UpdateAccounts();
				LoadProfile();
			}
		}

		/// <summary>
		/// Offers linking only the accounts not linked yet; a password only a phone account has.
		/// </summary>
		void UpdateAccounts()
		{
			// A Facebook-only user with no stored password sees the phone link button and no
			// password form.
			bool phone = Settings.IsUserLinked(AccountType.Phone) || !string.IsNullOrEmpty(Settings.Password);
			bool facebook = Settings.IsUserLinked(AccountType.Facebook) || AitActivity.AitApplication.FacebookLogged;
			FindViewById(Resource.Id.link_phone_btn).Visibility = phone ? ViewStates.Gone : ViewStates.Visible;
			FindViewById(Resource.Id.link_facebook_btn).Visibility = facebook ? ViewStates.Gone : ViewStates.Visible;
			FindViewById(Resource.Id.change_password_form).Visibility = phone ? ViewStates.Visible : ViewStates.Gone;
		}

		async void LoadProfile()
		{
			var profile = await ProfileResponse.GetAsync();
			// The fragment may be destroyed while the request runs; a null profile or a destroyed
			// fragment leaves the screen as it is.
			if (profile == null || Destroyed)
			{
				return;
			}
			RunOnUiThread(() =>
			{
				mProfile = profile;
				mName.EditText.Text = profile.FullName;
				if (!string.IsNullOrEmpty(profile.PhoneNumber))
				{
					FindViewById<TextView>(Resource.Id.registered_phone).Text = profile.PhoneNumber;
				}
				// The ambassador label is a static on SettingsFragment and may be null, so it is
				// shown only when present; it is never hidden here.
				if (profile.UserIsAmbassador && SettingsFragment.AmbassadorLabel != null)
				{
					SettingsFragment.AmbassadorLabel.Visibility = ViewStates.Visible;
				}
			});
		}

		void SaveProfile(object sender, EventArgs e)
		{
			// Birthday and gender are passed through unchanged; before the profile loads they are
			// null.
			var model = new ProfileModel { FullName = mName.EditText.Text, Birthday = mProfile?.Birthday, Gender = mProfile?.Gender };
			ValidationError error;
			if (!model.IsValid(out error))
			{
				AitActivity.Alert(Resource.String.profile_title, error.GetLocalizableErrorMessage());
				return;
			}
			AitActivity.ShowProgressDialog();
			model.Update(response => Done(Resource.String.profile_title, Resource.String.profile_saved), Failed(Resource.String.profile_title));
		}

		void ChangePassword(object sender, EventArgs e)
		{
			var model = new ChangePasswordModel
			{
				Password = mOldPassword.EditText.Text,
				NewPassword = mNewPassword.EditText.Text,
				ConfirmNewPassword = mConfirmPassword.EditText.Text
			};
			ValidationError error;
			if (!model.IsValid(out error))
			{
				AitActivity.Alert(Resource.String.change_password, error.GetLocalizableErrorMessage());
				return;
			}
			AitActivity.ShowProgressDialog();
			model.Change(response => RunOnUiThread(() =>
			{
				// The stored password signs the user in again, so it follows the change.
				if (!string.IsNullOrEmpty(Settings.Password))
				{
					Settings.Password = model.NewPassword;
				}
				// The token is replaced only when the response carries one.
				if (!string.IsNullOrEmpty(response.Token))
				{
					Settings.Token = response.Token;
				}
				mOldPassword.EditText.Text = mNewPassword.EditText.Text = mConfirmPassword.EditText.Text = string.Empty;
				Done(Resource.String.change_password, Resource.String.password_changed);
			}), Failed(Resource.String.change_password));
		}

		void Done(int titleId, int messageId)
		{
			AitActivity.HideProgressDialog();
			AitActivity.Alert(titleId, messageId);
		}

		/// <summary>
		/// Builds an error callback bound to a dialog title, so both requests share one failure
		/// path.
		/// </summary>
		Action<BaseResponse> Failed(int titleId)
		{
			return response =>
			{
				AitActivity.HideProgressDialog();
				AitActivity.Alert(titleId, response.GetLocalizableErrorMessage());
			};
		}
	}
}
