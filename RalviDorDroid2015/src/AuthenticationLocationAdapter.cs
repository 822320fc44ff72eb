/*
 * Lists purchase places as rows with a name, an optional address and a radio button, on top of
 * RadioButtonAdapter. Each radio button carries its position in Tag and reports check changes to
 * this adapter, whose base class receives them.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Single-choice rows of places where a product was bought: a tap on a row checks it.
    /// </summary>
    public class AuthenticationLocationAdapter : RadioButtonAdapter<AuthenticateLocationModel>, View.IOnClickListener
    {
        public void AddListItems(IEnumerable<AuthenticateLocationModel> items)
        {
            // Items are appended, not replaced, so repeated calls grow the list before the view
            // refreshes.
            mItems.AddRange(items);
            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Get(position);
            // A recycled row is reused, so every field below is set again and nothing from another
            // position stays.
            var layout = convertView ?? LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_radiobutton_simple, parent, false);
            ViewHolder.Get<TextView>(layout, Resource.Id.item_title).Text = item.Name;
            var address = ViewHolder.Get<TextView>(layout, Resource.Id.item_desc);
            address.Text = item.Address;
            // A null or empty address hides the second line.
            address.Visibility = string.IsNullOrEmpty(item.Address) ? ViewStates.Gone : ViewStates.Visible;
            var radioButton = ViewHolder.Get<RadioButton>(layout, Resource.Id.radioBtn);
            // The position in Tag tells the shared check listener which row changed.
            radioButton.Tag = position;
            radioButton.SetOnCheckedChangeListener(this);
            radioButton.Checked = position == CheckedPosition;
            layout.SetOnClickListener(this);
            return layout;
        }

        public void OnClick(View v)
        {
            // A tap anywhere on the row checks its radio button, so the whole row acts as the
            // choice.
            ViewHolder.Get<RadioButton>(v, Resource.Id.radioBtn).Checked = true;
        }
    }
}
