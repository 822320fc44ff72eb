using System;
using System.Linq;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Lists the chat channels: the system channel first, then the enabled server channels, with
    /// unread counts taken from the local chat service.
    /// </summary>
    public class LiveChatChannelsFragment : BaseFragment
    {
        #region FIELDS

        ListView mChannelsListView;

        #endregion

        #region PROPERTIES

        public ChatModel Model { get; set; }
        /// <summary>
        /// Static and shared by all instances; it holds the first model seen and stands in when a
        /// later Model has no Binder.
        /// </summary>
        public static ChatModel CachedModel { get; set; }

        #endregion

        #region INSTANSE

        public static LiveChatChannelsFragment Instance(ChatModel model)
        {
            return new LiveChatChannelsFragment 
            {
                Model = model
            };
        }

        #endregion

        #region EVENTS

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.live_chat_channels_page, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            InitView();

            if (Model != null)
            {
                Model.NewMessagesReceived += OnNewMessagesReceived;
            }
        }

        public override void OnDestroy()
        {
            if (Model != null)
            {
                Model.NewMessagesReceived -= OnNewMessagesReceived;
            }

            base.OnDestroy();
        }

        #endregion

        #region INIT

        void InitView()
        {
            if (CachedModel == null)
            {
                CachedModel = Model;
            }
            // Resetting this to 0 marks that no single channel is open while the list is shown.
            NotificationHelper.mCurrentChannel = ChatModel.EmptyChannelId;
            FindViewById(Resource.Id.live_chat_channels_button).Click += OnChannelSelected;
            mChannelsListView = FindViewById<ListView>(Resource.Id.live_chat_channels);

            var systemChannelItem = new ChannelItemModel()
            {
                Id = ChatModel.SystemChannelId,
                Name = ChatModel.SystemChannelName
            };

            // The system channel is shown at once, before the server list arrives, so the list is
            // never empty.
            mChannelsListView.Adapter = ChatChannelAdapter.Create(systemChannelItem);
            GetAvailableChannels();
        }

        #endregion

        void GetAvailableChannels()
		{
            ChannelsModel.GetAll(GetAvailableChannelsSuccess, GetAvailableChannelsError);
        }

        private void GetAvailableChannelsSuccess(ChannelsModel response) 
		{
			// With no channels, or only the system channel, the list is skipped and the system
			// chat opens directly.
			if (response.Channels.Count == 0 || 
			    (response.Channels.Count == 1 && response.Channels.First().Id == ChatModel.SystemChannelId))
			{
				RunOnUiThread(() => 
				{
			        LiveChatFragment.mProgress.Visibility = ViewStates.Gone;
				});

                Model.SelectChatChannel(ChatModel.SystemChannelId);
				return;
			}
			
            AddAvailableChannels(response.Channels);
        }

        void GetAvailableChannelsError(BaseResponse response) 
        {
            RunOnUiThread(() => 
			{
	            // The error alert is shown only when the pager is on page 1, so background loads
	            // on other pages stay silent.
	            if (MainActivity.mViewPager.CurrentItem == (int)PageType.LiveChat)
			    {
			        AitActivity.Alert(Resource.String.channels_title, response.GetLocalizableErrorMessage());
			    }
			});
        }

        #region NOTIFICATIONS

        public void OnNewMessagesReceived(object sender, NewMessagesModel e)
        {
            UpdateChannelsFromDb();
        }

        #endregion

        #region SELECTION

        void OnChannelSelected(object sender, EventArgs e)
        {
            ChatChannelAdapter adapter = ChannelsAdapter;
            int checkedPosition = adapter.CheckedPosition;
            // -1 means nothing is checked, so the button does nothing.
            if (checkedPosition == -1)
            {
                return;
            }

            ChannelItemModel selected = adapter.Get(checkedPosition);

            if (Model != null && selected != null)
            {
                Model.SelectChatChannel(selected.Id);
            }
        }

        #endregion

        #region SHOW LIST

        void UpdateChannelsFromDb()
        {
            // A model whose service binding is not yet set falls back to the cached one; if
            // neither has a Binder, the counts are left as they are.
            ChatModel model = Model;
            if (model.Binder == null)
            {
                model = CachedModel;
            }

            if (model.Binder == null)
            {
                return;
            }

            List<ChatChannel> channels = model.Binder.GetChatService().GetChannels();
            ChatChannelAdapter adapter = ChannelsAdapter;
            
            if (adapter != null && 
                channels != null &&
                channels.Any())
            {
                List<ChannelItemModel> channelsList = ChannelsAdapter.GetAll().ToList();

                foreach (ChatChannel newChannel in channels)
                {
                    ChannelItemModel curChannel = channelsList.FirstOrDefault(c => c.Id == newChannel.Id);
                    if (curChannel != null)
                    {
                        // Only channels already in the list are updated; channels known only
                        // locally are not added here.
                        curChannel.NewMessagesCount = newChannel.NotReadedMessageCount;
                    }
                }
                
                RunOnUiThread(() =>
                {
                    adapter.UpdateListItems(channelsList);
                });
            }
        }

        void AddAvailableChannels(List<Channel> channels)
        {
            ChatChannelAdapter adapter = ChannelsAdapter;
            
            if (adapter != null && channels != null)
            {
                List<ChannelItemModel> channelsList = ChannelsAdapter.GetAll().ToList();
                // The system channel is excluded because it is already the first item, which
                // avoids a duplicate row.
                channels.Where(c => c.Enabled && c.Id != ChatModel.SystemChannelId)
                       .ToList()
                       .ForEach(ch => {
                            channelsList.Add(new ChannelItemModel()
                            {
                                Id = ch.Id,
                                Name = ch.Name
                            });
                        });
                
                RunOnUiThread(() =>
                {
                    var f = ParentFragment as LiveChatFragment;
                    if (f != null)
                    {
                        f.HideProgress();
                    }

                    adapter.UpdateListItems(channelsList);
                    // Called after the list is replaced so that the new rows get their unread
                    // counts.
                    UpdateChannelsFromDb();
                });
            }
        }

        #endregion

        #region GETTERS

        public ChatChannelAdapter ChannelsAdapter
        {
            get { return mChannelsListView.Adapter as ChatChannelAdapter; }
        }

        #endregion
    }
}
