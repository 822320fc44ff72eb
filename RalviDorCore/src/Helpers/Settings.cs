using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace RalviDor.Core.Helpers
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Resolved on every access, so the platform settings implementation must be registered
        /// before the first read or write.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants
        private const string LastSessionTicketKey = "last_session_ticket_key";
        #endregion

        /// <summary>
        /// Returns default(DateTime) when the value was never stored, so callers must treat that
        /// value as no previous session.
        /// </summary>
        public static DateTime LastSessionTicketTime
        {
            get
            {
                return AppSettings.GetValueOrDefault(LastSessionTicketKey, default(DateTime));
            }
            set
            {
                // Persists under a fixed key; changing the key string loses the stored value for
                // existing installs.
                AppSettings.AddOrUpdateValue(LastSessionTicketKey, value);
            }
        }
    }
}
