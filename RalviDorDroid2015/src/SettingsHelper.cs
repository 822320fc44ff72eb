/*
 * Wraps the private ralvidor_settings shared preferences in typed properties, each keyed by its
 * own name. Every setter opens its own editor and calls Apply, so a value can be read at once
 * while the disk write happens in the background. Missing keys read as null, false or 0, except
 * GuestUser, which reads as true. RemoveUser clears the signed-in user's keys in one edit;
 * device-level keys such as Registered and the proxy error dates remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
		static readonly string[] UserKeys = { "PhoneNumber", "Password", "Token", "SmsSent", "GuestUser",
			"PointsAccepted", "PointsPending", "ParticipantId", "ParticipantTypes", "LastSessionTicketTime",
			AccountType.Phone.ToString(), AccountType.Facebook.ToString() };

		readonly ISharedPreferences mPreferences;

		public SettingsHelper(Context context)
		{
			mPreferences = context.GetSharedPreferences("ralvidor_settings", FileCreationMode.Private);
		}

		public string PhoneNumber { get { return GetString("PhoneNumber"); } set { SetString("PhoneNumber", value); } }
		public string Password { get { return GetString("Password"); } set { SetString("Password", value); } }
		public string Token { get { return GetString("Token"); } set { SetString("Token", value); } }
		/// <summary>
		/// Write-only, and kept in the Core settings rather than in these preferences;
		/// DateTime.Parse throws on null or on text that is not a date.
		/// </summary>
		public string LastSessionTicketTime { set { RalviDor.Core.Helpers.Settings.LastSessionTicketTime = DateTime.Parse(value); } }

		/// <summary>
		/// The device is registered with the service; kept across logouts.
		/// </summary>
		public bool Registered { get { return GetBool("Registered"); } set { SetBool("Registered", value); } }
		public bool RegisteredGooglePush { get { return GetBool("RegisteredGooglePush"); } set { SetBool("RegisteredGooglePush", value); } }
		/// <summary>
		/// A password reset PIN was sent to PhoneNumber.
		/// </summary>
		public bool SmsSent { get { return GetBool("SmsSent"); } set { SetBool("SmsSent", value); } }
		/// <summary>
		/// Defaults to true, so a fresh install, or the state after RemoveUser, counts as a guest
		/// until this is set false.
		/// </summary>
		public bool GuestUser { get { return mPreferences.GetBoolean("GuestUser", true); } set { SetBool("GuestUser", value); } }

		public int PointsAccepted { get { return GetInt("PointsAccepted"); } set { SetInt("PointsAccepted", value); } }
		public int PointsPending { get { return GetInt("PointsPending"); } set { SetInt("PointsPending", value); } }
		/// <summary>
		/// Computed, not stored: 120 accepted and 30 pending give 150.
		/// </summary>
		public int PointsTotal { get { return PointsAccepted + PointsPending; } }

		/// <summary>
		/// Stored only for mobile logistic users, so a participant id marks one.
		/// </summary>
		public int ParticipantId { get { return GetInt("ParticipantId"); } set { SetInt("ParticipantId", value); } }

		public List<string> ParticipantTypes
		{
			// Stored as one comma-joined string. Empty entries are dropped, so "a,,b" reads as a
			// and b, and a missing key gives an empty list, never null.
			get { return (GetString("ParticipantTypes") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
			// Setting null removes the key, which then reads back as an empty list.
			set { SetString("ParticipantTypes", value == null ? null : string.Join(",", value)); }
		}

		public bool IsMobileLogisticUser { get { return ParticipantId != 0; } }
		public bool IsRetailerUser { get { return Participant.IsRetailerUser; } }
		public bool IsOutsourceUser { get { return Participant.IsOutsourceUser; } }
		public bool IsDistributorUser { get { return Participant.IsDistributorUser; } }

		/// <summary>
		/// A throwaway LogInResponse carrying only the stored types, so the role checks reuse its
		/// logic.
		/// </summary>
		LogInResponse Participant { get { return new LogInResponse { ParticipantTypes = ParticipantTypes }; } }

		public void UpdateAccounts(UserAccounts accounts)
		{
			// A null accounts object marks both accounts as not linked.
			mPreferences.Edit().PutBoolean(AccountType.Phone.ToString(), accounts?.PhoneNumber ?? false)
				.PutBoolean(AccountType.Facebook.ToString(), accounts?.Facebook ?? false).Apply();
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
			// The fallback uses the round-trip "o" format, so it parses back to the exact
			// MinValue.
			return mPreferences.GetString(ProxyErrorPrefix + serverUrl, DateTime.MinValue.ToString("o"));
		}

		public void SetProxyLastErrorDate(string serverUrl, string date)
		{
			mPreferences.Edit().PutString(ProxyErrorPrefix + serverUrl, date).Apply();
		}

		public void RemoveUser()
		{
			var editor = mPreferences.Edit();
			// All removals go into one editor and one Apply, so the user's keys are cleared
			// together.
			foreach (var key in UserKeys)
			{
				editor.Remove(key);
			}
			editor.Apply();
		}

		string GetString(string key) { return mPreferences.GetString(key, null); }
		void SetString(string key, string value) { mPreferences.Edit().PutString(key, value).Apply(); }
		bool GetBool(string key) { return mPreferences.GetBoolean(key, false); }
		void SetBool(string key, bool value) { mPreferences.Edit().PutBoolean(key, value).Apply(); }
		int GetInt(string key) { return mPreferences.GetInt(key, 0); }
		void SetInt(string key, int value) { mPreferences.Edit().PutInt(key, value).Apply(); }
	}
}
