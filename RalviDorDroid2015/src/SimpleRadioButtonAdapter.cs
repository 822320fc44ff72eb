/*
 * Renders each character-sequence item as a row with a title and a radio button, and hides the
 * description. Whether a row's radio button is checked comes from the base adapter's
 * CheckedPosition. A tap anywhere on a row checks that row's button.
 */
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace RalviDor.Droid2015
{
	public class SimpleRadioButtonAdapter : RadioButtonAdapter<ICharSequence>, View.IOnClickListener
	{
		#region implemented abstract members of RadioButtonAdapter

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = Get (position);

			var layout =convertView;

			if (layout == null)
			{
				layout = LayoutInflater.From (parent.Context).Inflate(Resource.Layout.item_radiobutton_simple, parent, false);
			}

			var title=ViewHolder.Get<TextView> (layout,Resource.Id.item_title);
			var desc=ViewHolder.Get<TextView> (layout,Resource.Id.item_desc);
			var  radiobutton =ViewHolder.Get<RadioButton> (layout,Resource.Id.radioBtn);

			title.TextFormatted = item;
			desc.Visibility = ViewStates.Gone;
			// Recycled views can move between rows, so the position tag and the checked state are
			// reset on every bind. Without this, a reused row would keep its previous row's state.
			radiobutton.Tag = position;
			radiobutton.SetOnCheckedChangeListener(this);
			radiobutton.Checked=(CheckedPosition == position);
			layout.SetOnClickListener (this);

			return layout;
		}

		#endregion

		#region IOnClickListener implementation

		/// <summary>
		/// The view passed in is the row layout, since the listener is set on the layout in
		/// GetView.
		/// </summary>
		public void OnClick (View v)
		{
			//only check not uncheck
			ViewHolder.Get<RadioButton> (v, Resource.Id.radioBtn).Checked = true;
		}

		#endregion
	}
}
