/*
 * The purchases tab, for signed-in users only. Guests get a message layout, and OnActivityCreated
 * returns early, so mList stays null and OnResume loads nothing. For users, each resume loads
 * purchases into the adapter, local ones first and then service pages. Each page is stored locally
 * before it is shown. Purchases without an image take the image of their local scan. The empty
 * message appears only when neither source gave any purchase.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The Purchases tab: the signed-in user's purchases, first from the local store and then from
    /// the service; a purchase without its own image shows the image of its scan. Guests get a
    /// message layout.
    /// </summary>
    public class PurchasesFragment : BaseFragment
    {
        private ListView mList;
        private TextView mEmptyText;

        public static PurchasesFragment Instance()
        {
            return new PurchasesFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (!AitActivity.AitApplication.IsLogged)
            {
                View guestView = inflater.Inflate(Resource.Layout.rewards_guest, container, false);
                guestView.FindViewById<TextView>(Resource.Id.guestMessageText).SetText(Resource.String.purchases_guest_message);
                return guestView;
            }
            return inflater.Inflate(Resource.Layout.purchases, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (!AitActivity.AitApplication.IsLogged)
                return;

            mEmptyText = FindViewById<TextView>(Resource.Id.purchasesEmpty);
            mList = FindViewById<ListView>(Resource.Id.purchasesList);
            var adapter = new PurchaseAdapter();
            mList.Adapter = adapter;
            // The adapter also handles taps on its rows.
            mList.OnItemClickListener = adapter;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (mList != null)
                LoadPurchases();
        }

        private PurchaseAdapter ListAdapter
        {
            get { return (PurchaseAdapter)mList.Adapter; }
        }

        private async void LoadPurchases()
        {
            // The local purchases are shown before any network request.
            var local = await UserPurchase.GetAllAsync();
            await AddPurchases(local);
            // true only while neither the local store nor a service page has given a purchase.
            bool empty = !local.Any();

            // Pages are read until the service says no further page is ready; each is kept locally.
            long tsId = 0;
            PurchaseResponse response;
            do
            {
                response = await PurchaseModel.GetPurchasesAsync(tsId);
                // A failed or empty page stops paging without a message; purchases already shown
                // stay.
                if (response == null || !response.IsSuccess || !response.HasPurchases)
                    break;
                var page = response.Purchases.Select(p => (UserPurchase)p).ToList();
                page.ForEach(UserPurchase.UpdateOrInsert);
                await AddPurchases(page);
                empty = false;
                tsId = response.NextTsId ?? 0;
            } while (response.NextPackageReady && tsId > 0);

            // The method may resume after the fragment is gone, so views are touched only while it
            // still exists.
            if (!Destroyed)
                RunOnUiThread(() => mEmptyText.Visibility = empty ? ViewStates.Visible : ViewStates.Gone);
        }

        private async Task AddPurchases(List<UserPurchase> purchases)
        {
            // Only purchases without their own image look up a scan.
            foreach (var purchase in purchases.Where(p => string.IsNullOrEmpty(p.ProductImage)))
            {
                try
                {
                    var record = new ScanAndPurchase { Scan = await UserScan.GetByScanIdAsync(purchase.ScanId) };
                    purchase.ProductImage = record.Image;
                }
                catch (System.InvalidOperationException)
                {
                    // No local scan for this purchase: the row keeps no image.
                }
            }
            // Every purchase is added, whether or not an image was found.
            ListAdapter.AddListItems(purchases);
        }
    }
}
