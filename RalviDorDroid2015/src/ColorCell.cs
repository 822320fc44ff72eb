/*
 * Shows one colour item of the product information list: its name, its content text and a swatch
 * coloured from that content.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// A product colour: its name and a swatch of the colour given in the content.
    /// </summary>
    public class ColorCell : ProductInfoCell
    {
        private ProductInfo mColorInfo;

        /// <summary>
        /// The item's reward events go to the base cell.
        /// </summary>
        public ColorCell(ProductInfo colorInfo) : base(colorInfo.RewardEvents)
        {
            mColorInfo = colorInfo;
        }

        public override CellType Type
        {
            get { return CellType.Color; }
        }

        public override long ExpertId
        {
            // The item's own expert id wins; without one, the base value is used.
            get { return mColorInfo.ExpertId ?? base.ExpertId; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.product_info_color, parent, false);
            }
            Reward.AssignAndUpdateBadge(convertView);
            ViewHolder.Get<TextView>(convertView, Resource.Id.titleView).Text = mColorInfo.Name;
            ViewHolder.Get<TextView>(convertView, Resource.Id.contentView).Text = mColorInfo.Content;
            // Color.Transparent is passed as the fallback for content that ColorHelper can't turn
            // into a colour.
            ViewHolder.Get<View>(convertView, Resource.Id.colorView).SetBackgroundColor(ColorHelper.GetColor(mColorInfo.Content, Color.Transparent));
            UpdateDividerVisibility(convertView);
            // Runs on every GetView, recycled or not; whether it logs is left to
            // LogActionIfNeeded.
            LogActionIfNeeded(parent.Context, mColorInfo);
            return convertView;
        }
    }
}
