/*
 * Reports network status as the fixed value ReachableViaWiFiNetwork, without probing the
 * connection.
 */
using RalviDor.Core;
using RestSharp;

namespace RalviDor.Core
{
    public static class Reachability
    {
		public static NetworkStatus InternetConnectionStatus()
		{
			return NetworkStatus.ReachableViaWiFiNetwork;
		}
    }
}
