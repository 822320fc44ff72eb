/*
 * Application-wide state for the app: it lazily loads and caches the phone code, format and
 * country name from a bundled CSV asset keyed by the SIM country ISO, and reports device, OS and
 * locale details. OnCreate initialises the Facebook SDK, installs a REST client factory built from
 * those details and the stored login, posts user actions at startup and every two minutes, and
 * registers a broadcast receiver that keeps point totals in Settings. Settings is created on first
 * use and shared by the properties, the receiver handlers and the login and registration
 * callbacks.
 */
using System;
using Android.App;
using Android.Runtime;
using System.Threading.Tasks;
using RalviDor.Core;
using System.IO;
using Android.Util;
using Android.Content;
using Java.IO;
using Android.Telephony;
using Android.Provider;

using Xamarin.Facebook;
using Android.OS;
using Xamarin.Facebook.AppEvents;
using RalviDor.Droid2015;

namespace com.ait.ralvidor
{
	[Application(Name = "com.ait.ralvidor.AitApplication")]
	public class AitApplication : Application
	{
		/// <summary>
		/// Asset read by GetCountryInfo; each line holds four ';'-separated fields, the first being
		/// a country ISO code.
		/// </summary>
		const string COUNTRIES_FILENAME = "countries.csv";
		String mPhoneCode;
		String mPhoneFormat;
		string mDeviceId;

		string mCountry;

		/// <summary>
		/// Public mutable fields shared across the app; LastBarcode starts empty rather than null.
		/// </summary>
		public AuthenticateResponse LastAuthentication;
		public string LastBarcode = string.Empty;

		public AitApplication(IntPtr handle, JniHandleOwnership transfer)
			: base(handle, transfer) { }

		public String PhoneCode {
			get { 
				// A null field means not loaded yet; if no CSV row matched, all three stay null
				// and every access reloads the file.
				if (mPhoneCode == null) {
					LoadPhoneInfo ();
				}
				return mPhoneCode; }
		}

		public String PhoneFormat {
			get { 
				if (mPhoneFormat == null) {
					LoadPhoneInfo ();
				}
				return mPhoneFormat; }
		}

		public String CountryName {
			get { 
				if (mCountry == null) {
					LoadPhoneInfo ();
				}
				return mCountry; }
		}

		public String CountryISO {
			get {
				TelephonyManager manager = (TelephonyManager)GetSystemService (Context.TelephonyService);
				// Without a ready SIM the ISO is reported as empty, which makes LoadPhoneInfo skip
				// the lookup.
				if (manager.SimState != SimState.Ready) {
					return string.Empty;
				}
				return manager.SimCountryIso;
			}
		}

		public String NetworkCountryISO {
			get {
				var manager = (TelephonyManager)GetSystemService (Context.TelephonyService);
				if (manager.SimState != SimState.Ready) {
					return string.Empty;
				}
				return manager.NetworkCountryIso;
			}
		}

		public String DeviceId {
			get { 
				// Read once from the secure settings and cached for the life of the process.
				if (mDeviceId == null) {
					mDeviceId = Android.Provider.Settings.Secure.GetString (ContentResolver, Android.Provider.Settings.Secure.AndroidId);
					System.Console.WriteLine ("%%%%%%%%%%%%%%%%%%%%");
					Android.Util.Log.Debug("AIT", "DeviceId: " + mDeviceId);
					System.Console.WriteLine ("%%%%%%%%%%%%%%%%%%%%");
				}
				return mDeviceId; }
		}
			

		private void LoadPhoneInfo()
		{
			String iso = CountryISO;
			if (!string.IsNullOrEmpty(iso))
			{
				// Fields 1, 2 and 3 of the matched row become phone code, format and country name.
				String[] values = GetCountryInfo(iso);
				mPhoneCode = values[1];
				mPhoneFormat = values[2];
				mCountry = values[3];
			}
		}

		private string[] GetCountryInfo(String iso)
		{
			// Returned even when nothing matches, so callers get null entries instead of an
			// exception.
			string[] values = new string[4];
			//Find the csv file with inforamation about phone of all countries
			BufferedReader br = null;

			try
			{
				br = new BufferedReader(new InputStreamReader(Assets.Open(COUNTRIES_FILENAME)));
				string line;

				//Search the wanted country
				while ((line = br.ReadLine()) != null)
				{
					var phoneInfo = line.Split(';');
					// Rows without exactly four fields are skipped; the ISO match ignores case, so
					// "US" matches a row starting "us".
					if (phoneInfo.Length == 4 && phoneInfo[0].Equals(iso, StringComparison.OrdinalIgnoreCase))
					{
						// Only the first matching row is used.
						phoneInfo.CopyTo(values, 0);
						break;
					}
				}

			}
			catch (Exception e)
			{
				// Read errors are logged and the partly filled or empty array is still returned.
				Log.Error("AIT", e.Message);
			}
			finally
			{
				if (br != null)
				{
					try
					{
						br.Close();
					}
					catch (Java.IO.IOException e)
					{
						Log.Error("AIT", e.Message);
					}
				}
			}

			return values;
		}

		public string Language {
			get { 
				const string indonesian = "id";
				const string norwegian = "no";

				const string indonesianIso = "in";
				const string norwegianIso = "nb";

				// The first two letters of the locale, lowercased; for example "in" becomes "id"
				// and "nb" becomes "no" below, while "en" passes through.
				string language = this.Resources.Configuration.Locale.Language.Substring (0, 2).ToLower ();

				switch (language) {
				case indonesianIso:
					return indonesian;
				case norwegianIso:
					return norwegian;
				default:
					return language;
				}				
			}
		}

		public string OsVersion { 
			get {
				return "Android " + Android.OS.Build.VERSION.Release;
			}
		}

		public string DeviceName { 
			get {
				string manufacturer = Android.OS.Build.Manufacturer;
				string model = Android.OS.Build.Model;
				// Avoids repeating the maker, for example a model already starting with the
				// manufacturer name is returned as is.
				if (model.StartsWith(manufacturer)) 
				{
					return model;
				}
				return manufacturer + " " + model;
			}
		}

		public bool IsLogged {
			// Logged in with both a stored password and phone number, or with a current Facebook
			// access token.
			get { return ((!string.IsNullOrEmpty (Settings.Password) && !string.IsNullOrEmpty (Settings.PhoneNumber)) || FacebookLogged); }
		}

		SettingsHelper mSettings;
		public SettingsHelper Settings {
			get { 
				if (mSettings == null) {
					mSettings = new SettingsHelper (this);
				}
				return mSettings; }
		}

		public override void OnCreate() 
		{
			base.OnCreate ();

			// Replaces the VM policy with one built from an empty builder, so no VM checks are
			// enabled.
			StrictMode.SetVmPolicy (new StrictMode.VmPolicy.Builder ().Build ());

			// The SDK is initialised before app events are activated and before the client factory
			// can read AccessToken.
			FacebookSdk.SdkInitialize(ApplicationContext);
			AppEventsLogger.ActivateApp(this);

			InitializeRestClient ();

			Task.Factory.StartNew(async () => 
				{
					await UserAction.PostAndNotWait();
				});

			// 2 * 60 * 1000 = 120000 ms between repeated posts of user actions.
			System.Timers.Timer timer = new System.Timers.Timer(2 * 60 * 1000);						//2 mins.
			timer.Elapsed += (sender, e) => 
				{
					Task.Factory.StartNew(async () => 
						{
							await UserAction.PostAndNotWait();
						});
				};
			timer.Start();

			RegisterPointsBroadcastReceiver();
		}

		public void RegisterPointsBroadcastReceiver()
		{
			RewardsBroadcastReceiver receiver = new RewardsBroadcastReceiver();
			receiver.PointsAdded += (object sender, RewardsBroadcastReceiver.NewPointsArgs e) => 
				{
					//Add points to pending.
					Settings.PointsPending += e.NewPoints;
					//Broadcast Pending points to widgets.
					RewardsBroadcastSender.PointsChanged(this, Settings.PointsAccepted, Settings.PointsPending);
				};			
			receiver.PointsUpdated += (object sender, RewardsBroadcastReceiver.ChangePointsArgs e) => 
				{
					Settings.PointsAccepted = e.AcceptedPoints;
					Settings.PointsPending = e.PendingPoints;
				};			
			IntentFilter filter = RewardsBroadcastReceiver.ActionFilter;
			// Priority 999 places this receiver early among receivers of an ordered broadcast for
			// these actions.
			filter.Priority = 999;
			RegisterReceiver(receiver, filter);
		}

		public void InitializeRestClient()
		{
			// The lambda runs each time a client is requested, so device details, login data and
			// token are read fresh on every call, not at assignment.
			HttpClientFactory.Get = () => {
				DeviceModel device = new DeviceModel();
				device.UniqueId = DeviceId;
				device.Model = DeviceName;
				device.OS = OsVersion;
				device.Language = Language;
				device.CountryCode = NetworkCountryISO.ToLowerInvariant();

				bool registered = Settings.Registered;				
				LogInModel loginModel;

				// Facebook login sends only the access token; otherwise the stored phone number
				// and password are sent.
				if (!FacebookLogged) {
					loginModel = new LogInModel ();
					loginModel.PhoneNumber = Settings.PhoneNumber;
					loginModel.Password = Settings.Password;
				} else {
					loginModel = new LogInModel ();
					loginModel.AccessToken = AccessToken.CurrentAccessToken.Token;
				}

				var proxyDelegates = new AitProxyDelegates (){
					GetLastErrorDate = GetLastErrorDate,
					SetLastErrorDate = SetLastErrorDate
				};

				return new AitRestClient (device, registered, loginModel, Settings.Token, OnRegisterSuccess, OnLogInSuccess, proxyDelegates);
			};

			Javax.Net.Ssl.HttpsURLConnection.DefaultHostnameVerifier = new AitHostnameVerifier ();
		}

		public void OnRegisterSuccess(BaseResponse response)
		{
			Settings.Registered = true;
		}

		public void OnLogInSuccess(LogInResponse response)
		{
			Settings.Token = response.Token;
			// Participant data is stored only for responses marked as mobile logistic users.
			if (response.IsMobileLogisticUser) {
				Settings.ParticipantId = response.ParticipantId;
				Settings.ParticipantTypes = response.ParticipantTypes;
			}
		}			

		public string GetLastErrorDate(string serverUrl)
		{
			return Settings.GetProxyLastErrorDate (serverUrl);
		}

		public void SetLastErrorDate(string serverUrl, string date)
		{
			Settings.SetProxyLastErrorDate (serverUrl, date);
		}


		public Boolean FacebookLogged
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}
	}
}
