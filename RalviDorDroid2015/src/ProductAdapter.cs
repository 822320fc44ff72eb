/*
 * Adapter for the scan history list that also handles taps on it. AddListItems merges each new
 * batch with the current items and sorts them by ScanId, highest first, so the order does not
 * depend on batch order. A tap stores the scan's content and barcode on the application object and
 * opens the product screen with the from-history flag. The product screen reads the scan from the
 * application object, not from the intent.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Koush;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The user's earlier scans, newest first, with how long ago each was made; a tap reopens the
    /// scan's product screen.
    /// </summary>
    public class ProductAdapter : AitAdapter<UserScan>, AdapterView.IOnItemClickListener
    {
        public void AddListItems(IEnumerable<UserScan> scans)
        {
            // Concat keeps duplicates, so a scan added twice appears twice. Example: existing ids
            // 5 and 3 plus a batch with 4 give 5, 4, 3.
            mItems = mItems.Concat(scans).OrderByDescending(s => s.ScanId).ToList();
            NotifyDataSetChanged();
        }

        public void AddListItems(IEnumerable<Scan> scans)
        {
            // Each Scan is turned into a UserScan through the cast, then takes the same merge
            // path.
            AddListItems(scans.Select(s => (UserScan)s));
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var scan = Get(position);
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.history_list_item, parent, false);
            }
            var content = scan.Content;
            ViewHolder.Get<TextView>(convertView, Resource.Id.productName).Text = content?.ProductName;
            ViewHolder.Get<TextView>(convertView, Resource.Id.barcode).Text = scan.Barcode;
            // Both times are converted to milliseconds since the Unix epoch, and the text is
            // resolved to whole minutes.
            ViewHolder.Get<TextView>(convertView, Resource.Id.scanDate).Text = DateUtils.GetRelativeTimeSpanString(
                (long)(scan.ScanDateUtc - System.DateTime.UnixEpoch).TotalMilliseconds, System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), DateUtils.MinuteInMillis);
            if (!string.IsNullOrEmpty(content?.ProductImageURL))
            {
                UrlImageViewHelper.SetUrlDrawable(ViewHolder.Get<ImageView>(convertView, Resource.Id.productImage), content.ProductImageURL);
            }
            return convertView;
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            var scan = Get(position);
            var activity = (BaseActivity)parent.Context;
            // A scan without content does nothing when tapped.
            if (scan.Content == null)
            {
                return;
            }
            activity.AitApplication.LastAuthentication = scan.Content;
            activity.AitApplication.LastBarcode = scan.Barcode;
            var intent = new Intent(activity, typeof(ProductInfoActivity));
            intent.PutExtra(ProductInfoActivity.ViewFromHistoryKey, true);
            activity.StartActivity(intent);
        }
    }
}
