/*
 * Shows chat channels as single-choice rows with a name, an unread-count badge and a radio button,
 * on top of RadioButtonAdapter.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Chat channels as single-choice rows with their unread counts.
    /// </summary>
    public class ChatChannelAdapter : RadioButtonAdapter<ChannelItemModel>, View.IOnClickListener
    {
        /// <summary>
        /// The adapter starts with the given channel as its only row.
        /// </summary>
        public static ChatChannelAdapter Create(ChannelItemModel firstChannel)
        {
            var adapter = new ChatChannelAdapter();
            adapter.UpdateListItems(new List<ChannelItemModel> { firstChannel });
            return adapter;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ChannelItemModel item = Get(position);
            View layout = convertView ?? LayoutInflater.From(parent.Context)
                                                       .Inflate(Resource.Layout.live_chat_channel_item, parent, false);

            ViewHolder.Get<TextView>(layout, Resource.Id.item_title).Text = item.Name;
            var count = ViewHolder.Get<TextView>(layout, Resource.Id.live_chat_channel_count);
            // A zero count hides the badge: NewMessagesCount 3 shows "3", and 0 shows nothing.
            count.Text = item.NewMessagesCount.ToString();
            count.Visibility = item.NewMessagesCount > 0 ? ViewStates.Visible : ViewStates.Gone;

            var radioButton = ViewHolder.Get<RadioButton>(layout, Resource.Id.radioBtn);
            // Tag carries the position for the check listener the base adapter provides.
            radioButton.Tag = position;
            radioButton.SetOnCheckedChangeListener(this);
            radioButton.Checked = (CheckedPosition == position);
            layout.SetOnClickListener(this);

            return layout;
        }

        public void OnClick(View v)
        {
            // A tap anywhere on the row checks the radio button, so the whole row acts as the
            // choice.
            ViewHolder.Get<RadioButton>(v, Resource.Id.radioBtn).Checked = true;
        }
    }
}
