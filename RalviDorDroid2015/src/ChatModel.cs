using System;
using Android.Content;
using Android.Views;
using Android.OS;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Shared state for one chat session: the selected channel, the service binding and the
	/// support-status indicator.
	/// </summary>
	public class ChatModel
    {
        #region CONSTANTS

        public const int SystemChannelId = 1;
        /// <summary>
        /// 0 means no channel is selected; 1 is the fixed system channel.
        /// </summary>
        public const int EmptyChannelId = 0;
        public const string SystemChannelName = "RalviDor Pty Ltd.";

        #endregion

        #region FIELDS

        public Intent ChatServiceIntent;
        public LiveChatFragment.MessageReceiver MessageReciever;
        public ChatServiceConnection ServiceConnection;

        #endregion

        #region PROPERTIES

        public int ChannelId { get; set; }
        public long? ScanId { get; set; }
        public IMenu IndicatorMenu { get; set; }

        public bool SupportOnline { get; set; }
        public bool AnswerIfOffline { get; set; }
        public event EventHandler<NewMessagesModel> NewMessagesReceived;
        public event EventHandler<int> ChatChannelSelected;

        public bool Initialized { get; set; }
        public ChatServiceBinder Binder { get; set; }
        public bool ServiceBound { get; set; }
        #endregion

        #region GETTERS

        /// <summary>
        /// Null until a menu is attached or when the menu has no status item; callers must check
        /// for null.
        /// </summary>
        public IMenuItem OnlineIndicator
        {
            get 
            { 
                return IndicatorMenu == null
                    ? null
                    : IndicatorMenu.FindItem(Resource.Id.menu_support_status);
            }
        }

        public bool NoChannel
        {
            get { return ChannelId == EmptyChannelId; }
        }

        public bool SystemChat
        {
            get { return ChannelId == SystemChannelId; }
        }

        #endregion

        #region FACTORY
        public static ChatModel Create()
        {
            // Starts with no channel and no scan id, with the offline auto-reply turned on.
            return Create(EmptyChannelId, null);
        }

        public static ChatModel Create(int channelId, long? scanId)
        {
            return new ChatModel
            {
                ChannelId = channelId,
                ScanId = scanId,
                AnswerIfOffline = true
            };
        }
        #endregion

        #region METHODS

        public void CheckOnlineStatus()
        {
            ClientStatusModel.GetSupportStatus(ChannelId,
                CheckOnlineStatusSuccess,
                null);
        }

        private void CheckOnlineStatusSuccess(SupportStatusResponse response)
        {
            SupportOnline = response.Online;

            IMenuItem onlineIndicator = OnlineIndicator;
            if (onlineIndicator != null)
            {
                int iconResourceId = response.Online 
                    ? Resource.Drawable.ic_message_online
                    : Resource.Drawable.ic_message_offline;

                // The status reply may arrive on a worker thread, so the icon change is posted to
                // the main looper.
                new Handler(Looper.MainLooper).Post(delegate 
                { 
                    onlineIndicator.SetIcon(iconResourceId);
                });
            }
        }

        public void SetMyStatus(bool online)
        {
            new ClientStatusModel(
                channelId: ChannelId, 
                status: (online) ? ClientStatus.ChatOpened : ClientStatus.ChatClosed).Send();
        }

        public void NotifyNewMessagesReceived(NewMessagesModel newMessages)
        {
            // The null check avoids an exception when nobody has subscribed.
            if (NewMessagesReceived != null)
            {
                NewMessagesReceived(this, newMessages); 
            }
        }

        public void SelectChatChannel(int channelId)
        {
            if (ChatChannelSelected != null)
            {
                ChatChannelSelected(this, channelId);
            }
        }

        /// <summary>
        /// Clears only the channel and scan; the binding and status flags are kept.
        /// </summary>
        public void Reset()
        {
            ChannelId = EmptyChannelId;
            ScanId = null;
        }

        #endregion
    }
}
