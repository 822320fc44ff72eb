using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using com.ait.ralvidor;
using RalviDor.Core;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Base of the app's activities: toolbar, progress dialog, alerts and the user's session.
	/// </summary>
	public class BaseActivity : AppCompatActivity
	{
		ProgressDialog mProgressDialog;

		public AitApplication AitApplication => (AitApplication)Application;
		public SettingsHelper Settings => AitApplication.Settings;
		public AlertDialog.Builder DialogBuilder => new AlertDialog.Builder(this);

		/// <summary>
		/// Makes the layout's toolbar the action bar; the main screen's has its own id.
		/// </summary>
		public virtual void InitToolbar()
		{
			SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar) ?? FindViewById<Toolbar>(Resource.Id.main_toolbar));
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Both may be called from any thread; a second show keeps the one dialog.
		/// </summary>
		public void ShowProgressDialog()
		{
			RunOnUiThread(() =>
			{
				if (mProgressDialog == null)
				{
					mProgressDialog = new ProgressDialog(this);
					mProgressDialog.SetCancelable(false);
				}
				mProgressDialog.Show();
			});
		}

		public void HideProgressDialog()
		{
			RunOnUiThread(() => mProgressDialog?.Dismiss());
		}

		public void Alert(int titleId, int messageId, EventHandler<DialogClickEventArgs> handler = null)
		{
			Alert(GetString(titleId), GetString(messageId), handler);
		}

		public void Alert(int titleId, string message, EventHandler<DialogClickEventArgs> handler = null)
		{
			Alert(GetString(titleId), message, handler);
		}

		public void Alert(string title, string message, EventHandler<DialogClickEventArgs> handler = null)
		{
			RunOnUiThread(() => DialogBuilder.SetTitle(title).SetMessage(message).SetCancelable(false)
				.SetPositiveButton(Android.Resource.String.Ok, handler ?? delegate { }).Show());
		}

		public void Alert(int titleId, int messageId, int positiveId, int negativeId, Action positive, Action negative)
		{
			RunOnUiThread(() => DialogBuilder.SetTitle(titleId).SetMessage(messageId)
				.SetPositiveButton(positiveId, (s, e) => positive?.Invoke())
				.SetNegativeButton(negativeId, (s, e) => negative?.Invoke()).Show());
		}

		public void HideSoftKeyboard(View view = null)
		{
			view = view ?? CurrentFocus;
			if (view != null)
			{
				((InputMethodManager)GetSystemService(InputMethodService)).HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
			}
		}

		/// <summary>
		/// Starts the activity as the only one of a new task.
		/// </summary>
		public void StartNewTask(Type type)
		{
			StartActivity(new Intent(this, type).AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask));
		}

		/// <summary>
		/// Drops the user's cached scans, purchases and chats, e.g. when accounts are merged.
		/// </summary>
		public void DropCachedData()
		{
			UserScan.DropTable();
			UserPurchase.DropTable();
			ChatChannel.DropTable();
			ChatMessage.DropTable();
		}

		public void Logout()
		{
			FacebookController.Logout();
			Settings.RemoveUser();
			DropCachedData();
			// The chat service keeps this user's channels and messages in memory.
			StopService(new Intent(this, typeof(ChatService)));
			StartNewTask(typeof(MainActivity));
		}

		public AuthenticateModel GetRalvidorModel(string code)
		{
			return FillRalvidorModel(new AuthenticateModel { Databar = code });
		}

		public AuthenticateModel GetRalvidorModel(long brandId, string serialNumber)
		{
			return FillRalvidorModel(new AuthenticateModel { BrandId = brandId, SerialNumber = serialNumber });
		}

		AuthenticateModel FillRalvidorModel(AuthenticateModel model)
		{
			var location = AitLocationManager.Instance.LastLocation;
			if (location != null)
			{
				model.Latitude = AitLocationManager.ScaleCoordinate(location.Latitude);
				model.Longitude = AitLocationManager.ScaleCoordinate(location.Longitude);
				model.Accurate = (int)location.Accuracy;
				model.LocationDate = DateTimeOffset.FromUnixTimeMilliseconds(location.Time).UtcDateTime;
			}
			model.Language = AitApplication.Language;
			model.CountryISO = CountryIsoHelper.ToNumeric(AitApplication.NetworkCountryISO).ToString();
			return model;
		}
	}
}
