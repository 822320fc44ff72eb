/*
 * Hosts the chat pages in a child container and ties their lifetime to the chat service. On
 * activity creation it registers a receiver that passes new-message broadcasts to the shared
 * ChatModel, starts and binds the service, and listens on the model for a chosen channel. The same
 * ChatModel goes to every child page, so binding, channel and menu state are shared. The messages
 * page opens only once a channel is set and the service is bound, whichever comes last. OnDestroy
 * undoes the subscriptions, the receiver and the binding, and resets the notification channel and
 * online status when a channel was open.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The Live chat tab: binds the chat service and shows the channel list until a channel is
    /// chosen, then that channel's messages.
    /// </summary>
    public class LiveChatFragment : BaseFragment
    {
        #region FIELDS

        /// <summary>
        /// Static, so it holds the spinner of the most recently created view, and HideProgress on
        /// any instance hides that one.
        /// </summary>
        public static ProgressBar mProgress;

        #endregion

        #region PROPERTIES

        public ChatModel Model { get; set; }

        #endregion

        #region INSTANSE

        /// <summary>
        /// Model is set only here; every other member reads it without a null check.
        /// </summary>
        public static LiveChatFragment Instance(int channelId, long? scanId)
        {
            return new LiveChatFragment
            {
                Model = ChatModel.Create(channelId, scanId)
            };
        }

        #endregion

        #region EVENTS

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View rootView = inflater.Inflate(Resource.Layout.live_chat, container, false);
            mProgress = rootView.FindViewById<ProgressBar>(Resource.Id.live_chat_progress);
            return rootView;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // The receiver is kept on the model so OnDestroy unregisters the same instance.
            Model.MessageReciever = new MessageReceiver(Model);
            Activity.RegisterReceiver(Model.MessageReciever, new IntentFilter(ChatService.ActionNewMessages));

            // Started as well as bound, so the service keeps fetching while no chat page is open.
            Model.ChatServiceIntent = new Intent(Activity, typeof(ChatService));
            Activity.StartService(Model.ChatServiceIntent);
            Model.ServiceConnection = new ChatServiceConnection(Model);
            // Subscribed before BindService so the callback is in place when the connection is
            // reported.
            Model.ServiceConnection.Connected += OnServiceConnected;
            Activity.BindService(Model.ChatServiceIntent, Model.ServiceConnection, Bind.AutoCreate);

            // A channel picked on the channel list page arrives through this event.
            Model.ChatChannelSelected += OnChatChannelSelected;
            // Without this, OnCreateOptionsMenu is not called.
            HasOptionsMenu = true;

            // A channel given at start opens once the service is bound.
            if (Model.NoChannel)
            {
                ShowPage(LiveChatChannelsFragment.Instance(Model));
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.live_chat, menu);
            // The menu is kept on the model; with a channel already chosen, the online status is
            // checked straight away.
            Model.IndicatorMenu = menu;
            if (!Model.NoChannel)
            {
                Model.CheckOnlineStatus();
            }
        }

        public override void OnDestroy()
        {
            Model.ChatChannelSelected -= OnChatChannelSelected;
            Model.ServiceConnection.Connected -= OnServiceConnected;
            Activity.UnregisterReceiver(Model.MessageReciever);
            if (!Model.NoChannel)
            {
                // ShowMessagesPage sets the current channel and raises the user's status, so both
                // are reset only when a channel was open.
                NotificationHelper.mCurrentChannel = ChatModel.EmptyChannelId;
                Model.SetMyStatus(false);
            }

            // Android throws when unbinding a connection that is not bound, hence the check and
            // the reset flag.
            if (Model.ServiceBound)
            {
                Activity.UnbindService(Model.ServiceConnection);
                Model.ServiceBound = false;
            }

            base.OnDestroy();
        }

        #endregion

        #region METHODS

        void OnChatChannelSelected(object sender, int channelId)
        {
            // The page switch must run on the UI thread, whichever thread raised the event.
            RunOnUiThread(() =>
            {
                Model.ChannelId = channelId;
                // The messages page reads the bound service; until then it opens from
                // OnServiceConnected.
                if (Model.ServiceBound)
                {
                    ShowMessagesPage();
                }
            });
        }

        void OnServiceConnected(object sender, EventArgs e)
        {
            // With no channel yet, the list page stays and OnChatChannelSelected opens the
            // messages later.
            if (!Model.NoChannel)
            {
                ShowMessagesPage();
            }
        }

        void ShowMessagesPage()
        {
            NotificationHelper.mCurrentChannel = Model.ChannelId;
            // FirstOrDefault gives null when the service does not list this channel, and then no
            // unread count is changed.
            ChatChannel channel = Model.Binder.GetChatService().GetChannels().FirstOrDefault(c => c.Id == Model.ChannelId);
            if (channel != null)
            {
                channel.NotReadedMessageCount = 0;
            }

            Model.SetMyStatus(true);
            HideProgress();
            ShowPage(LiveChatMessagesFragment.Instance(Model));
        }

        void ShowPage(BaseFragment page)
        {
            // Replace drops whatever page is in the container, so opening the messages discards
            // the channel list page.
            var transaction = ChildFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.live_chat_content, page);
            transaction.Commit();
        }

        public void HideProgress()
        {
            RunOnUiThread(() =>
            {
                mProgress.Visibility = ViewStates.Gone;
            });
        }

        #endregion

        /// <summary>
        /// Receives the chat service's new-messages broadcast and passes it to the model.
        /// </summary>
        public class MessageReceiver : BroadcastReceiver
        {
            readonly ChatModel mModel;

            public MessageReceiver(ChatModel model)
            {
                mModel = model;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // GetIntArrayExtra and GetStringArrayExtra return null for a missing extra, so
                // each field may be null independently.
                mModel.NotifyNewMessagesReceived(new NewMessagesModel
                {
                    UniqueChannels = intent.GetIntArrayExtra(ChatService.ExtraChannels),
                    NewMessagesCount = intent.GetIntArrayExtra(ChatService.ExtraCounts),
                    ChannelNames = intent.GetStringArrayExtra(ChatService.ExtraNames)
                });
            }
        }
    }
}
