/*
 * Picks a proxy URL for a country from the configured static proxies. A proxy is skipped while its
 * last recorded error is more recent than its retry timeout. Error dates are read through
 * delegates that the caller supplies, so where they are stored stays outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace RalviDor.Core
{
	public class AitProxy
	{
		public string Url { get; set; }

		public int NextAttemptTimeout { get; set; }

		public IEnumerable<string> Countries { get; set; }

		public AitProxy(string url, IEnumerable<string> countries) : this(url, countries, AppConfig.ProxyErrorTimeout)
		{
		}

		public AitProxy(string url, IEnumerable<string> countries, int nextAttemptTimeout)
		{
			this.Url = url;
			this.Countries = countries;
			this.NextAttemptTimeout = nextAttemptTimeout;
		}

		public bool IsUsableForCountry(string country)
		{
			// Country matching is exact string equality, and a proxy with no country list never
			// matches.
			return this.Countries != null && this.Countries.Any (c => c.Equals (country));
		}

		public static string GetProxyForCountry(AitProxyDelegates delegates, string country)
		{
			var proxies = AppConfig.StaticProxies;
			if (proxies != null && proxies.Any()) {
				var userProxies = proxies.Where(p => p.IsUsableForCountry(country));
				// Proxies are tried in configured order, and the first one past its waiting time
				// wins.
				foreach (var proxy in userProxies) {
					if (proxy != null) {
						// The stored date string is parsed with round-trip kind, so a UTC-marked
						// value stays UTC when compared with UtcNow. For example, an error at
						// 10:00 with a 5-minute timeout makes the proxy usable only after 10:05.
						var errorDate = DateTime.Parse (delegates.GetLastErrorDate (proxy.Url), null, System.Globalization.DateTimeStyles.RoundtripKind);
						var nextAttemptTime = errorDate.AddMinutes(proxy.NextAttemptTimeout);
						if (DateTime.UtcNow > nextAttemptTime)
							return proxy.Url;
					}
				}
			}
			// Null when no proxies are configured, none serves the country, or every match is
			// still waiting.
			return null;
		}
	}

	public class AitProxyDelegates
	{
		public Func<string, string> GetLastErrorDate { get; set; }

		public Action<string, string> SetLastErrorDate { get; set; }
	}
}
