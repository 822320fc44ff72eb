namespace AuthenticateDb
{
	/// <summary>
	/// Push registration for Google Cloud Messaging.
	/// </summary>
	public static class GcmBroadcastReceiver
	{
		/// <summary>
		/// The sender id of the app's GCM project (placeholder).
		/// </summary>
		public static readonly string[] SENDER_IDS = { "YOUR_GCM_SENDER_ID" };
	}
}
