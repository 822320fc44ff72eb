using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The Settings tab's content for a guest: log in, sign up, or log in with Facebook.
	/// </summary>
	public class SettingsGuestFragment : BaseFragment
	{
		public static SettingsGuestFragment Instance()
		{
			return new SettingsGuestFragment();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate(Resource.Layout.settings_guest, container, false);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			FindViewById(Resource.Id.login_btn).Click += (sender, e) => StartActivity(typeof(LoginActivity));
			FindViewById(Resource.Id.signup_btn).Click += (sender, e) => StartActivity(typeof(RegisterActivity));
			FindViewById(Resource.Id.facebook_login_btn).Click += (sender, e) =>
				StartActivityForResult(new Intent(Activity, typeof(FacebookLoginActivity))
					.PutExtra(FacebookLoginActivity.RequestKey, FacebookLoginActivity.RequestLogin), FacebookLoginActivity.RequestLogin);
		}

		/// <summary>
		/// Signed in with Facebook: the main screen starts again for the signed-in user.
		/// </summary>
		public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == FacebookLoginActivity.RequestLogin && resultCode == Result.Ok)
			{
				AitActivity.StartNewTask(typeof(MainActivity));
			}
		}
	}
}
