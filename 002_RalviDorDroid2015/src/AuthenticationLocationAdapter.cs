using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Single-choice rows of places where a product was bought: a tap on a row checks it.
    /// </summary>
    public class AuthenticationLocationAdapter : AitAdapter<AuthenticateLocationModel>
    {
        /// <summary>
        /// -1 while no row is checked.
        /// </summary>
        public int CheckedPosition { get; private set; } = -1;

        public void UpdateListItems(IEnumerable<AuthenticateLocationModel> items)
        {
            mItems = new List<AuthenticateLocationModel>(items);
            CheckedPosition = -1;
            NotifyDataSetChanged();
        }

        public void AddListItems(IEnumerable<AuthenticateLocationModel> items)
        {
            mItems.AddRange(items);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Get(position);
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_radiobutton_simple, parent, false);
                convertView.Click += (sender, e) =>
                {
                    CheckedPosition = (int)((View)sender).Tag;
                    NotifyDataSetChanged();
                };
            }
            convertView.Tag = position;
            ViewHolder.Get<TextView>(convertView, Resource.Id.item_title).Text = item.Name;
            var address = ViewHolder.Get<TextView>(convertView, Resource.Id.item_desc);
            address.Text = item.Address;
            address.Visibility = string.IsNullOrEmpty(item.Address) ? ViewStates.Gone : ViewStates.Visible;
            var radioButton = ViewHolder.Get<RadioButton>(convertView, Resource.Id.radioBtn);
            radioButton.Clickable = false;
            radioButton.Checked = position == CheckedPosition;
            return convertView;
        }
    }
}
