// Stands in for the Baidu push SDK (Baidu.Android.PushService): starting work is accepted; nothing is pushed.
using Android.Content;

namespace Baidu.Android.PushService
{
    public static class PushConstants
    {
        public const int LoginTypeApiKey = 0;
    }

    public static class PushSettings
    {
        public static void EnableDebugMode(Context context, bool debugEnabled) { }
    }

    public static class PushManager
    {
        public static void StartWork(Context context, int loginType, string apiKey) { }
    }
}
