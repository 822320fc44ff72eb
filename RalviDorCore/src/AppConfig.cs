/*
 * Holds process-wide settings: the service base address, read once when the type initializes from
 * an environment variable or else a built-in default, plus timing and retry constants.
 */
namespace RalviDor.Core
{
	public static class AppConfig 
	{
		/// <summary>
		/// The service address; the RALVIDOR_API_URL environment variable overrides it.
		/// </summary>
		public static readonly string ApiBaseUrl = System.Environment.GetEnvironmentVariable("RALVIDOR_API_URL") ?? "https://partners.api.example/mapi/v425";

		/// <summary>
		/// Two minutes in milliseconds: 2 * 1000 * 60 = 120000.
		/// </summary>
		public const int RequestTimeout = 2 * 1000 * 60;
		public const int RequestAttemptCount = 3;
		public const int ProxyErrorTimeout = 24 * 60;
		public const int LogSendingInterval = 2 * 60 * 1000;
		public const int RequestChatMessagesInterval = 20 * 1000;

		public const int SessionKeyLifetime = 12;
		public static readonly AitProxy[] StaticProxies = new AitProxy[] {
    	};
	}
}
