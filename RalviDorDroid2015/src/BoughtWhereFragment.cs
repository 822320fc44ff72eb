/*
 * Lists the shops where the item was bought, starting from the contract's first page with an extra
 * 'other shop' row at position 0, and loads further pages as the user nears the end.
 * EndlessScrollListener raises LoadNewPage, OnLoadNewPage requests the next page through
 * AuthenticateLocationModel.GetLocations, and GetLocationsSuccess appends the results on the UI
 * thread. Done stores the chosen location's address or name on AuthenticationLocationActivity and
 * passes the position and Id to the hosting IOnItemSelected activity. Contract must be set, as
 * Instance does, before the view is created.
 */
using Android.Views;
using Android.OS;
using Android.Widget;
using RalviDor.Core;
using System.Collections.Generic;
using System;
using System.Linq;

namespace RalviDor.Droid2015
{
    public class BoughtWhereFragment : BaseFragment
    {
        /// <summary>
        /// Id of the extra 'other shop' row inserted at position 0, which Done passes on when that
        /// row is chosen.
        /// </summary>
        public const int OtherShopId = -100;

        private ListView mList;

        public static BoughtWhereFragment Instance(BoughtFragmentContract contract)
        {
            return new BoughtWhereFragment() { Contract = contract };
        }

        public BoughtFragmentContract Contract { get; set; }

        #region events

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.bought_page, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            InitView();
        }

        public void InitView()
        {
            FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.bought_where_title);

            var btn = FindViewById<Button>(Resource.Id.button);
            btn.SetText(Resource.String.bought_where_done);
            btn.Click += Done;

            InitList();
        }

        #endregion

        #region helper methods
        private void InitList()
        {
            mList = FindViewById<ListView>(Resource.Id.list);

            var endlessScrollListener = new EndlessScrollListener();
            endlessScrollListener.LoadNewPage += OnLoadNewPage;
            mList.SetOnScrollListener(endlessScrollListener);

            var adapter = new AuthenticationLocationAdapter();

            // Copies FirstPageItems into a new list, so the insert below leaves the contract's
            // sequence unchanged. A null FirstPageItems makes this constructor throw.
            var items = new List<AuthenticateLocationModel>(Contract.FirstPageItems);
            items.Insert(0, new AuthenticateLocationModel() {  Id = OtherShopId, Name = Resources.GetString(Resource.String.bought_where_other_shop)});
            adapter.UpdateListItems(items);
            mList.Adapter = adapter;
        }

        private void OnLoadNewPage(object sender, EndlessScrollListener.LoadNewPageEventArgs e)
        {
			// Count includes the inserted 'other shop' row. If ItemsPerPage were 20, a first page
			// of 19 locations gives a Count of 20 and paging goes on, while 18 locations give 19
			// and no further page is requested.
			if(ListAdapter.Count < AuthenticateLocationModel.ItemsPerPage) 
			{
				return; 
			}

            // The listener sets its page to 1 on the first non-empty layout and reports Page 2 for
            // the first request, so this passes 1 as the page on that first load.
            GetLocations(Contract.OnlineShops, e.Page - 1);
        }

        #endregion

        #region event handler
        private void Done(object sender, EventArgs e)
        {
            var selectedPos = ListAdapter.CheckedPosition;
            // With nothing checked the position is -1 and the Id falls back to 1. Otherwise it is
            // the row's own Id, which is OtherShopId for row 0.
            var selectedId = (selectedPos != -1) ? ListAdapter.Get(selectedPos).Id : 1;
            if (selectedPos != -1)
            {
                var location = ListAdapter.Get (selectedPos);
                // Address is preferred over Name. The 'other shop' row has only Name set, so its
                // localized label is stored.
                AuthenticationLocationActivity.mSelectedLocation = location.Address ?? location.Name;
            }
            ((IOnItemSelected)Activity).OnItemSelected(selectedPos, selectedId);
        }
        #endregion

        #region location

        private void GetLocations(bool onlineShops, int page)
        {
            AuthenticateLocationModel.GetLocations(AitActivity.AitApplication.LastAuthentication.ScanId.ToString(),onlineShops, page, response => GetLocationsSuccess(response), response => GetLocationsError(response));            
        }
        private void GetLocationsSuccess(AuthenticateLocationResponse response)
        {
            RunOnUiThread(() => {
                // A null or empty page adds nothing. The total count then stays the same, and the
                // listener, already waiting for growth, requests no more pages.
                if (response.Locations != null && response.Locations.Count > 0)
                {
                    ListAdapter.AddListItems(response.Locations);
                }
            });
        }
        private void GetLocationsError(BaseResponse response)
        {
        }
        #endregion

        private AuthenticationLocationAdapter ListAdapter
        {
            get
            {
                // Reads the adapter back from mList, so it only works after InitList has assigned
                // it.
                return (AuthenticationLocationAdapter)mList.Adapter;
            }
        }
    }
}
