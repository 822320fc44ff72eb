using Android.Views;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Message rows of one channel: who wrote it, the text and the time.
    /// </summary>
    public class ChatMessageAdapter : AitAdapter<MessageModel>
    {
        /// <summary>
        /// The service's record of the shown channel; null for the system chat.
        /// </summary>
        public ChatChannel CurrentChannel { get; set; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MessageModel message = Get(position);
            View layout = convertView ?? LayoutInflater.From(parent.Context)
                                                       .Inflate(Resource.Layout.live_chat_message_item, parent, false);

            ViewHolder.Get<TextView>(layout, Resource.Id.live_chat_item_author).Text = message.MessageType == MessageType.Outcome
                ? parent.Context.GetString(Resource.String.live_chat_me)
                : CurrentChannel?.Name ?? ChatModel.SystemChannelName;
            ViewHolder.Get<TextView>(layout, Resource.Id.live_chat_item_text).Text = message.Text;
            ViewHolder.Get<TextView>(layout, Resource.Id.live_chat_item_date).Text = message.Date;

            return layout;
        }
    }
}
