using Android.OS;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Hands the running chat service to the pages that bind it.
    /// </summary>
    public class ChatServiceBinder : Binder
    {
        readonly ChatService mService;

        public ChatServiceBinder(ChatService service)
        {
            mService = service;
        }

        public ChatService GetChatService()
        {
            return mService;
        }
    }
}
