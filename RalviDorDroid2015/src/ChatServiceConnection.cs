using System;
using Android.Content;
using Android.OS;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Puts the chat service's binder on the model once bound.
    /// </summary>
    public class ChatServiceConnection : Java.Lang.Object, IServiceConnection
    {
        readonly ChatModel mModel;

        public event EventHandler Connected;

        public ChatServiceConnection(ChatModel model)
        {
            mModel = model;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            mModel.Binder = service as ChatServiceBinder;
            mModel.ServiceBound = true;
            // Pages shown before the binding read the service's messages and counts now.
            mModel.NotifyNewMessagesReceived(new NewMessagesModel());
            if (Connected != null)
            {
                Connected(this, EventArgs.Empty);
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            mModel.ServiceBound = false;
        }
    }
}
