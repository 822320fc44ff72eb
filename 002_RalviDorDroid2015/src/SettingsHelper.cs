using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The user's settings, kept in the app's shared preferences under the property names.
	/// </summary>
	public class SettingsHelper
	{
		const string ProxyErrorPrefix = "proxy_error_";

		/// <summary>
		/// Keys of the signed-in user, removed on logout; the device's own keys stay.
		/// </summary>
		static readonly string[] UserKeys = { nameof(PhoneNumber), nameof(Password), nameof(Token), nameof(SmsSent), nameof(GuestUser),
			nameof(PointsAccepted), nameof(PointsPending), nameof(ParticipantId), nameof(ParticipantTypes), nameof(LastSessionTicketTime),
			nameof(AccountType.Phone), nameof(AccountType.Facebook) };

		readonly ISharedPreferences mPreferences;

		public SettingsHelper(Context context)
		{
			mPreferences = context.GetSharedPreferences("ralvidor_settings", FileCreationMode.Private);
		}

		public string PhoneNumber { get => GetString(); set => SetString(value); }
		public string Password { get => GetString(); set => SetString(value); }
		public string Token { get => GetString(); set => SetString(value); }
		public string LastSessionTicketTime { set => RalviDor.Core.Helpers.Settings.LastSessionTicketTime = DateTime.Parse(value); }

		/// <summary>
		/// The device is registered with the service; kept across logouts.
		/// </summary>
		public bool Registered { get => GetBool(); set => SetBool(value); }
		public bool RegisteredGooglePush { get => GetBool(); set => SetBool(value); }
		/// <summary>
		/// A password reset PIN was sent to PhoneNumber.
		/// </summary>
		public bool SmsSent { get => GetBool(); set => SetBool(value); }
		public bool GuestUser { get => mPreferences.GetBoolean(nameof(GuestUser), true); set => SetBool(value); }

		public int PointsAccepted { get => GetInt(); set => SetInt(value); }
		public int PointsPending { get => GetInt(); set => SetInt(value); }
		public int PointsTotal => PointsAccepted + PointsPending;

		/// <summary>
		/// Stored only for mobile logistic users, so a participant id marks one.
		/// </summary>
		public int ParticipantId { get => GetInt(); set => SetInt(value); }

		public List<string> ParticipantTypes
		{
			get => (GetString() ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			set => SetString(value == null ? null : string.Join(",", value));
		}

		public bool IsMobileLogisticUser => ParticipantId != 0;
		public bool IsRetailerUser => Participant.IsRetailerUser;
		public bool IsOutsourceUser => Participant.IsOutsourceUser;
		public bool IsDistributorUser => Participant.IsDistributorUser;

		LogInResponse Participant => new LogInResponse { ParticipantTypes = ParticipantTypes };

		public void UpdateAccounts(UserAccounts accounts)
		{
			mPreferences.Edit().PutBoolean(nameof(AccountType.Phone), accounts?.PhoneNumber ?? false)
				.PutBoolean(nameof(AccountType.Facebook), accounts?.Facebook ?? false).Apply();
		}

		public void SetUserLinked(AccountType type)
		{
			mPreferences.Edit().PutBoolean(type.ToString(), true).Apply();
		}

		public bool IsUserLinked(AccountType type)
		{
			return mPreferences.GetBoolean(type.ToString(), false);
		}

		/// <summary>
		/// Never failed proxies read as failing long ago, since the caller parses the date.
		/// </summary>
		public string GetProxyLastErrorDate(string serverUrl)
		{
			return mPreferences.GetString(ProxyErrorPrefix + serverUrl, DateTime.MinValue.ToString("o"));
		}

		public void SetProxyLastErrorDate(string serverUrl, string date)
		{
			mPreferences.Edit().PutString(ProxyErrorPrefix + serverUrl, date).Apply();
		}

		public void RemoveUser()
		{
			var editor = mPreferences.Edit();
			foreach (var key in UserKeys)
			{
				editor.Remove(key);
			}
			editor.Apply();
		}

		string GetString([CallerMemberName] string key = null) => mPreferences.GetString(key, null);
		void SetString(string value, [CallerMemberName] string key = null) => mPreferences.Edit().PutString(key, value).Apply();
		bool GetBool([CallerMemberName] string key = null) => mPreferences.GetBoolean(key, false);
		void SetBool(bool value, [CallerMemberName] string key = null) => mPreferences.Edit().PutBoolean(key, value).Apply();
		int GetInt([CallerMemberName] string key = null) => mPreferences.GetInt(key, 0);
		void SetInt(int value, [CallerMemberName] string key = null) => mPreferences.Edit().PutInt(key, value).Apply();
	}
}
