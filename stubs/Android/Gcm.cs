// Stands in for the Xamarin GCM client (Gcm.Client): registration hands back an id; nothing is pushed.
using System;
using Android.Content;

namespace Gcm.Client
{
    public static class GcmClient
    {
        static string sRegistrationId;
        public static void CheckDevice(Context context) { }
        public static void CheckManifest(Context context) { }
        public static string GetRegistrationId(Context context) { return sRegistrationId ?? string.Empty; }
        public static void Register(Context context, params string[] senderIds) { sRegistrationId = "gcm-" + Guid.NewGuid().ToString("N"); }
    }
}
