using Javax.Net.Ssl;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// The app's hostname verifier; it keeps the platform's check for every host.
	/// </summary>
	public class AitHostnameVerifier : Java.Lang.Object, IHostnameVerifier
	{
		readonly IHostnameVerifier mDefaultVerifier = HttpsURLConnection.DefaultHostnameVerifier;

		public bool Verify(string hostname, ISSLSession session)
		{
			return mDefaultVerifier.Verify(hostname, session);
		}
	}
}
