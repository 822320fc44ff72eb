/*
 * Binds each redeem reward to a list row showing its name, its points and, when it has one, an
 * icon loaded from its URL. Every row sends taps back to this adapter. The adapter raises
 * RedeemRewardSelected with the tapped reward, or with null when AcceptedPoints does not cover it,
 * so handlers must treat null as too few points.
 */
using System;
using Android.Views;
using Android.Widget;
using Koush;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The redeem types with their points; a tapped row is reported, or null when the accepted
    /// points do not cover it.
    /// </summary>
    public class RedeemRewardAdapter : AitAdapter<RedeemRewardModel>, View.IOnClickListener
    {
        public int AcceptedPoints { get; set; }

        public event EventHandler<RedeemRewardModel> RedeemRewardSelected;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            RedeemRewardModel item = Get(position);
            View layout = convertView ?? LayoutInflater.From(parent.Context)
                                                       .Inflate(Resource.Layout.redeem_reward_item, parent, false);

            ViewHolder.Get<TextView>(layout, Resource.Id.item_title).Text = item.Name;
            ViewHolder.Get<TextView>(layout, Resource.Id.item_desc).Text =
                string.Format(parent.Context.GetString(Resource.String.label_points_number), item.Points);
            if (!string.IsNullOrEmpty(item.IconUrl))
            {
                ViewHolder.Get<ImageView>(layout, Resource.Id.redeem_reward_icon).SetUrlDrawable(item.IconUrl);
            }

            // The position is stored on every bind because a recycled row shows a different item
            // each time; OnClick reads it back to find the item.
            layout.Tag = position;
            layout.SetOnClickListener(this);

            return layout;
        }

        public void OnClick(View v)
        {
            RedeemRewardModel item = Get((int)v.Tag);
            if (RedeemRewardSelected != null)
            {
                // With AcceptedPoints 500, a 300-point reward is passed on and an 800-point one
                // gives null; equal points count as covered.
                RedeemRewardSelected(this, item.Points <= AcceptedPoints ? item : null);
            }
        }
    }
}
