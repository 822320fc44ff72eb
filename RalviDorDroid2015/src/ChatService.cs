/*
 * A bound service that polls for chat messages and keeps channels and messages in memory lists
 * that the chat pages read directly. On creation it loads the stored channels and messages, then
 * on the main looper merges them, broadcasts once and starts a timer that posts RequestMessages
 * there. Each request asks for messages after mLastReceivedId. A reply merges channels, adds
 * unseen messages, raises unread counts, saves to the store in the background and broadcasts the
 * new answers. A reply marked NextPackageReady triggers the next request at once, and mRequesting
 * keeps only one request in flight.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Fetches new chat messages every AppConfig.RequestChatMessagesInterval, keeps them with their
    /// channels in memory and in the local stores, and broadcasts that new ones came.
    /// </summary>
    [Service]
    public class ChatService : Service
    {
        #region CONSTANTS

        public const string ActionNewMessages = "RalviDor.Droid2015.NEW_CHAT_MESSAGES";
        public const string ExtraChannels = "channels";
        public const string ExtraCounts = "counts";
        public const string ExtraNames = "names";

        #endregion

        #region FIELDS

        /// <summary>
        /// Static so callers can reach the binder; each OnCreate replaces it with one for the new
        /// instance.
        /// </summary>
        public static IBinder mBinder;
        public static bool isPushNotification;

        /// <summary>
        /// Changed only on the main looper, where the timer's ticks and the reply handlers are
        /// posted.
        /// </summary>
        readonly List<MessageModel> mMessages = new List<MessageModel>();
        readonly List<ChatChannel> mChannels = new List<ChatChannel>();
        Handler mHandler;
        Timer mTimer;
        /// <summary>
        /// True while a request is in flight; success and failure both reset it on the main looper.
        /// </summary>
        bool mRequesting;
        /// <summary>
        /// The highest id received from the service or the local store: the user's own sent
        /// messages do not count, so an answer given before them is still fetched.
        /// </summary>
        int mLastReceivedId;

        #endregion

        #region SERVICE

        public override void OnCreate()
        {
            base.OnCreate();
            // A main-looper handler so all list changes and requests run on one thread.
            mHandler = new Handler(Looper.MainLooper);
            mBinder = new ChatServiceBinder(this);
            LoadFromDb();
        }

        public override IBinder OnBind(Intent intent)
        {
            return mBinder;
        }

        public override void OnDestroy()
        {
            // The timer exists only once LoadFromDb has merged, so it may still be null here.
            if (mTimer != null)
            {
                mTimer.Dispose();
            }

            base.OnDestroy();
        }

        #endregion

        #region STORE

        public List<ChatChannel> GetChannels()
        {
            // The live list is returned, not a copy, so callers see later changes and can change
            // it.
            return mChannels;
        }

        public List<MessageModel> GetMessages()
        {
            return mMessages;
        }

        public void AddMessage(MessageModel message)
        {
            // A message whose Id is already held is ignored; the check scans every message.
            if (!mMessages.Any(m => m.Id == message.Id))
            {
                mMessages.Add(message);
            }
        }

        public async Task SaveChannelsToDb()
        {
            // ToList takes a snapshot, so the channel list may change on the main looper while
            // this awaits.
            foreach (ChatChannel channel in mChannels.ToList())
            {
                await ChatChannel.InserOrUpdate(channel);
            }
        }

        async void LoadFromDb()
        {
            List<ChatChannel> channels = await ChatChannel.GetAllAsync();
            List<ChatMessage> messages = await ChatMessage.GetAllAsync();

            // Lists are only changed on the main looper, where the pages read them.
            mHandler.Post(() =>
            {
                // Channels already in memory keep their copy; stored duplicates are skipped.
                mChannels.AddRange(channels.Where(c => FindChannel(c.Id) == null).ToList());
                // Stored messages are placed before any already present, skipping ids already
                // held.
                mMessages.InsertRange(0, messages.Select(m => (MessageModel)m)
                                                 .Where(m => !mMessages.Any(x => x.Id == m.Id)).ToList());
                // DefaultIfEmpty makes an empty store give 0 instead of throwing in Max; stored
                // ids 4, 9 and 7 give 9.
                mLastReceivedId = messages.Select(m => m.Id).DefaultIfEmpty().Max();
                // An empty broadcast tells the pages the stored data is ready, with empty arrays.
                Broadcast(new List<MessageModel>());
                // Polling starts only after the load, at once (due time 0) and then every
                // interval; the timer thread only posts to the main looper.
                mTimer = new Timer(o => mHandler.Post(RequestMessages), null, 0, AppConfig.RequestChatMessagesInterval);
            });
        }

        ChatChannel FindChannel(int channelId)
        {
            return mChannels.FirstOrDefault(c => c.Id == channelId);
        }

        #endregion

        #region REQUEST

        void RequestMessages()
        {
            // A tick is skipped while a reply is pending, so requests never overlap.
            if (mRequesting)
            {
                return;
            }

            mRequesting = true;
            LocalMessageModel.GetMessages(mLastReceivedId,
                response => mHandler.Post(() => OnMessagesReceived(response)),
                response => mHandler.Post(() => mRequesting = false));
        }

        void OnMessagesReceived(MessagesResponse response)
        {
            mRequesting = false;
            List<MessageModel> received = response.Messages ?? new List<MessageModel>();
            // Append keeps the old id for an empty reply: last 12 with received ids 13 and 15
            // gives 15, and none gives 12.
            mLastReceivedId = received.Select(m => m.Id).Append(mLastReceivedId).Max();

            // Reply channels are merged first, so the messages below find their named channels.
            foreach (Channel channel in response.Channels ?? new List<Channel>())
            {
                ChatChannel known = FindChannel(channel.Id);
                if (known == null)
                {
                    mChannels.Add(new ChatChannel { Id = channel.Id, Name = channel.Name });
                }
                else
                {
                    known.Name = channel.Name;
                }
            }

            // Only ids not already held count as new; only these raise counts, get saved and are
            // broadcast.
            List<MessageModel> newMessages = received
                .Where(m => !mMessages.Any(x => x.Id == m.Id))
                .ToList();

            foreach (MessageModel message in newMessages)
            {
                ChatChannel channel = FindChannel(message.ChannelId);
                if (channel == null)
                {
                    // A message for an unknown channel creates a channel without a name.
                    channel = new ChatChannel { Id = message.ChannelId };
                    mChannels.Add(channel);
                }

                // Only answers count as unread, and none in the channel on screen.
                if (message.MessageType == MessageType.Income && message.ChannelId != NotificationHelper.mCurrentChannel)
                {
                    channel.NotReadedMessageCount++;
                }
            }

            mMessages.AddRange(newMessages);
            // The save is started and not awaited, so the broadcast below doesn't wait for the
            // store.
            Task.Run(async () =>
            {
                await SaveChannelsToDb();
                foreach (MessageModel message in newMessages)
                {
                    await ChatMessage.Add(message);
                }
            });

            if (newMessages.Any())
            {
                Broadcast(newMessages);
            }

            // More messages are waiting, so the next request goes out at once; mRequesting is
            // already false, so the call is not skipped.
            if (response.NextPackageReady)
            {
                RequestMessages();
            }
        }

        /// <summary>
        /// Sends the channels of the new answers, their counts and names to the chat pages.
        /// </summary>
        void Broadcast(List<MessageModel> newMessages)
        {
            // Only answers are counted: two in channel 3 and one in channel 5 give channels [3, 5]
            // and counts [2, 1], in order of first appearance.
            var incoming = newMessages.Where(m => m.MessageType == MessageType.Income)
                                      .GroupBy(m => m.ChannelId)
                                      .ToList();

            var intent = new Intent(ActionNewMessages);
            intent.PutExtra(ExtraChannels, incoming.Select(g => g.Key).ToArray());
            intent.PutExtra(ExtraCounts, incoming.Select(g => g.Count()).ToArray());
            // Every grouped channel exists, since OnMessagesReceived adds one for each new message
            // before broadcasting.
            intent.PutExtra(ExtraNames, incoming.Select(g => FindChannel(g.Key).Name).ToArray());
            SendBroadcast(intent);
        }

        #endregion
    }
}
