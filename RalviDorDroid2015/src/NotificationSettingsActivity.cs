/*
 * Loads the user's privacy settings, builds one row per brand and sends the changes on Save. Each
 * brand's checkboxes write straight into that brand's model object, and the top checkbox is read
 * only at save time. Loading and saving share one failure handler that closes the progress dialog
 * and shows the error.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The user's privacy settings: notifications on or off, and per brand its offers and news.
	/// </summary>
	[Activity]
	public class NotificationSettingsActivity : BaseActivity
	{
		CheckBox mEnabled;
		LinearLayout mBrands;
		SettingsModel mSettings;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.notification_settings);
			InitToolbar();
			SupportActionBar.SetTitle(Resource.String.push_settings);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			mEnabled = FindViewById<CheckBox>(Resource.Id.notifications_enabled);
			mBrands = FindViewById<LinearLayout>(Resource.Id.notification_brands);
			FindViewById(Resource.Id.save_notifications).Click += (sender, e) => Save();
			UserAction.Log(UserActionType.ViewPrivacySettings);
			ShowProgressDialog();
			// Success is moved to the UI thread because ShowSettings touches views.
			SettingsModel.GetPrivacySettings(settings => RunOnUiThread(() => ShowSettings(settings)), Failed);
		}

		void ShowSettings(SettingsModel settings)
		{
			HideProgressDialog();
			mSettings = settings;
			// A null brand list becomes an empty array, so the loop and the later save never see
			// null.
			mSettings.Brands = mSettings.Brands ?? new BrandSettingsModel[0];
			mEnabled.Checked = settings.IsEnabled;
			foreach (var brand in mSettings.Brands)
			{
				var row = LayoutInflater.Inflate(Resource.Layout.notification_brand_row, mBrands, false);
				row.FindViewById<TextView>(Resource.Id.brand_name).Text = brand.Name;
				var offers = row.FindViewById<CheckBox>(Resource.Id.brand_offers);
				offers.Checked = brand.IsOffer;
				// Each closure captures its own brand, so toggles edit mSettings, and nothing is
				// sent until Save.
				offers.CheckedChange += (sender, e) => brand.IsOffer = e.IsChecked;
				var info = row.FindViewById<CheckBox>(Resource.Id.brand_info);
				info.Checked = brand.IsInfo;
				info.CheckedChange += (sender, e) => brand.IsInfo = e.IsChecked;
				mBrands.AddView(row);
			}
		}

		void Save()
		{
			// Pressing save before the settings have loaded does nothing.
			if (mSettings == null)
			{
				return;
			}
			// IsEnabled is written to the object returned by Clone, not to mSettings.
			var model = mSettings.Clone();
			model.IsEnabled = mEnabled.Checked;
			ShowProgressDialog();
			model.Save(response =>
			{
				HideProgressDialog();
				// After a successful save, closing the alert ends the screen.
				Alert(Resource.String.push_settings, Resource.String.notification_settings_saved, (sender, e) => Finish());
			}, Failed);
		}

		void Failed(BaseResponse response)
		{
			HideProgressDialog();
			Alert(Resource.String.push_settings, response.GetLocalizableErrorMessage());
		}
	}
}
