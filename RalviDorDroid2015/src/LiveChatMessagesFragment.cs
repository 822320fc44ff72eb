using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
	/// <summary>
	/// Shows the messages of one channel, sends new ones, and shows an offline auto-reply when
	/// support is offline.
	/// </summary>
	public class LiveChatMessagesFragment : BaseFragment
    {
        #region FIELDS
        EditText 	mMessageView;
        ListView 	mMessagesList;
        ImageButton mSendButton;
        #endregion

        #region PROPERTIES

        public ChatModel Model { get; set; }

        #endregion

        #region INSTANSE

        public static LiveChatMessagesFragment Instance(ChatModel model)
        {
            return new LiveChatMessagesFragment 
            {  
                Model = model
            };
        }

        #endregion

        #region EVENTS

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.live_chat_messages_page, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            
            InitView();

            if (Model != null)
            {
                Model.NewMessagesReceived += OnNewMessagesReceived;
                ShowMessages();
            }

            UserAction.Log(UserActionType.OpenLiveChat);
        }

        public override void OnDestroy()
        {
            if (Model != null)
            {
                Model.NewMessagesReceived -= OnNewMessagesReceived;

                // The service is unbound here because this fragment owns the binding once it is
                // marked bound.
                if (Model.ServiceBound)
                {
                    Activity.UnbindService(Model.ServiceConnection);
                    Model.ServiceBound = false;
                }
            }

            base.OnDestroy();
        }

        #endregion

        #region INIT

        private void InitView()
        {
            // Send button
            mSendButton = FindViewById<ImageButton>(Resource.Id.live_chat_send_button);
            mSendButton.Click += SendMessage;

            // Message
            mMessageView = FindViewById<EditText>(Resource.Id.live_chat_message);
            mMessageView.TextChanged += delegate
            {
                if (mMessageView.Text.Length > 0)
                {
                    mSendButton.SetImageResource(Resource.Drawable.ic_send_enabled);
                }
                else if (mMessageView.Text.Length == 0)
                {
                    mSendButton.SetImageResource(Resource.Drawable.ic_send_disabled);
                }
            };

            // List
            mMessagesList = FindViewById<ListView>(Resource.Id.live_chat_list);
            // Together these keep the newest message in view at the bottom as the list grows.
            mMessagesList.TranscriptMode = TranscriptMode.AlwaysScroll;
            mMessagesList.StackFromBottom = true;

            mMessagesList.Adapter = new ChatMessageAdapter();
        }

        #endregion

        #region SUPPORT STATUS

        private void CheckOnlineStatus()
        {
            // A null error callback means a failed status check changes nothing on screen.
            ClientStatusModel.GetSupportStatus(Model.ChannelId, 
                CheckOnlineStatusSuccess,
                null);
        }

        private void CheckOnlineStatusSuccess(SupportStatusResponse response)
        {
            Model.SupportOnline = response.Online;

            // Checked again on the UI thread because the menu can go away before the posted action
            // runs.
            if (Model.OnlineIndicator != null)
            {
                int iconResourceId = response.Online 
                    ? Resource.Drawable.ic_message_online
                    : Resource.Drawable.ic_message_offline;

                RunOnUiThread(() => 
                {
                    if (Model.OnlineIndicator != null)
                    {
                        Model.OnlineIndicator.SetIcon(iconResourceId);
                    }
                });
            }
        }

        #endregion

        #region NOTIFICATIONS

        public void OnNewMessagesReceived(object sender, NewMessagesModel e)
        {
            ShowMessages();
        }

        #endregion

        #region METHODS

        public void ShowMessages()
		{
			CheckOnlineStatus();
			// Channel 0 is the empty channel, so there is nothing to mark as read.
			if (Model.ChannelId != ChatModel.EmptyChannelId) 
			{
				ChatChannel.MarkAsRead(Model.ChannelId);
            }
            			
            if (Model.ServiceBound)
            {
                ChatService service = Model.Binder.GetChatService();

			    var adapter = mMessagesList.Adapter as ChatMessageAdapter;
			    // The channel is picked once per adapter; the system chat has no channel record.
			    if (!Model.SystemChat && adapter != null && adapter.CurrentChannel == null)
			    {
			        adapter.CurrentChannel = service.GetChannels().
			        FirstOrDefault(c => c.Id == Model.ChannelId);

			        if (adapter.CurrentChannel != null)
			        {
			            adapter.CurrentChannel.NotReadedMessageCount = 0;
			        }
			    }

                List<MessageModel> messages = service.GetMessages()
                                                     .Where(m => m.ChannelId == Model.ChannelId)
                                                     .ToList();

                ShowMessages(messages);
            }
            else
            {
                // Without a bound service there is nothing to show, so the spinner is just hidden.
                RunOnUiThread(() =>
                {
                    LiveChatFragment.mProgress.Visibility = ViewStates.Gone;
                });
            }
        }

        void ShowMessages(IList<MessageModel> messages)
        {
            RunOnUiThread(() =>
            {
                var adapter = mMessagesList.Adapter as ChatMessageAdapter;
                adapter.UpdateListItems(messages);
            });
        }
        #endregion

        #region Send message

        void SendMessage(object sender, EventArgs e)
        {
            // An empty message is ignored here, before any validation or network call.
            string txtMessage = mMessageView.Text;
            if (string.IsNullOrEmpty(txtMessage))
            {
                return;
            }
            
            var newMessage = new LocalMessageModel()
            {
                ChannelId = Model.ChannelId,
                ScanId = Model.ScanId,
                Text = txtMessage
            };

            ValidationError error;
            if (newMessage.IsValid(out error))
            {
                AitActivity.ShowProgressDialog();
                newMessage.Send(SendMessageSuccess, SendMessageError);
            }
            else
            {
                AitActivity.Alert(Resource.String.channels_title, error.GetLocalizableErrorMessage());
            }
        }

        private void SendMessageSuccess(SendMessageResponse response)
        {
			UserAction.Log(UserActionType.ChatAccepted);
      
            RunOnUiThread(() => 
            {
                AitActivity.HideProgressDialog();
                AitActivity.HideSoftKeyboard(mMessageView);

                // add message to local list
                var message = new MessageModel
                {
                    Id = response.Id,
                    MessageType = MessageType.Outcome,
                    ChannelId = Model.ChannelId,
                    Date = response.Date,
                    Text = mMessageView.Text
                };

                if (Model.ServiceBound)
                {
                    ChatService chatService = Model.Binder.GetChatService();
                    chatService.AddMessage(message);
                    bool hasChannel = chatService.GetChannels()
                                                 .Any(c => c.Id == Model.ChannelId);

                    // A channel first used by this send is added locally and saved in the
                    // background so it shows in the channel list.
                    if (!hasChannel)
                    {
                        chatService
                            .GetChannels()
                            .Add(new ChatChannel{Id = Model.ChannelId});

                        Task.Factory.StartNew(async () =>
                            {
                                await chatService.SaveChannelsToDb();
                            });
                    }

                    // When support is online, the list is rebuilt from the service.
                    if (Model.SupportOnline)
                    {
                        ShowMessages();
                    }
                    else if (Model.AnswerIfOffline)
                    {
                        var messageList = new List<MessageModel>(
                            Model.Binder.GetChatService().GetMessages().Where(m => m.ChannelId == Model.ChannelId));

                        var noOnlineMessage = new MessageModel
                        {
                            Date = response.Date,
                            MessageType = MessageType.Income,
                            Text = Resources.GetString(Resource.String.support_status_offline),
                            ChannelId = Model.ChannelId
                        };

                        messageList.Add(noOnlineMessage);

                        ShowMessages(messageList);
                    }
                    else
                    {
                        ShowMessages();
                    }
                }

                // Cleared only after the message model above has copied the text.
                mMessageView.Text = string.Empty;
                
                Task.Factory.StartNew(async () =>
                    {
                        await ChatMessage.Add(message);
                    });
            });

            // Runs at once, not on the UI thread, so the indicator may update before the list
            // does.
            CheckOnlineStatus();
        }

        void SendMessageError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
                AitActivity.HideSoftKeyboard(mMessageView);

                AitActivity.Alert(Resource.String.channels_title, response.GetLocalizableErrorMessage());
            });
        }
        #endregion

        public override void OnResume()
        {
            base.OnResume();
            if (Model == null)
                return;
            // On resume, reattaches to the running service's static binder, if the service has
            // made one.
            if(Model.Binder == null)
            {
                Model.Binder = ChatService.mBinder as ChatServiceBinder;
                Model.ServiceBound = Model.Binder != null;
            }
            ShowMessages();
        }
    }
}
