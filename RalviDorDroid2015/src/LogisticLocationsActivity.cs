/*
 * Lists the logistic user's locations, with filtering by a search box, and passes the chosen one
 * to the assignment screen. The adapter starts empty and a snapshot of its items is taken. The
 * request then replaces the items and takes the snapshot again, so a search filters the loaded
 * list and clearing the search restores it. mRMA, read from the intent, selects the request and
 * the title and is forwarded to the next screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The logistic user's locations (the return locations with extra "locations_rma"), searchable
    /// by name or address; the chosen one opens the assignment screen.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.StateHidden)]
    public class LogisticLocationsActivity : BaseActivity
    {
        private bool mRMA;
        private ListView mList;
        private EditText mSearch;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_logistic_locations);
            // Must be read before InitToolbar, which picks the title from it.
            mRMA = Intent.GetBooleanExtra("locations_rma", false);
            InitToolbar();

            mList = FindViewById<ListView>(Resource.Id.locationsList);
            mList.Adapter = new LocationsAdapter();
            // Gives the adapter an origin to restore even before the response arrives.
            Locations.SaveOriginItems();
            mList.ItemClick += OnLocationClick;
            mSearch = FindViewById<EditText>(Resource.Id.locationsSearch);
            mSearch.TextChanged += OnSearch;

            ShowProgressDialog();
            LogisticLocationResponse.Get(mRMA, response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                // A null location list is shown as an empty one.
                Locations.UpdateListItems(response.Locations ?? new List<LogisticLocationModel>());
                // Taken after the update, so an empty query restores the loaded list rather than
                // the empty starting one.
                Locations.SaveOriginItems();
            }), response =>
            {
                HideProgressDialog();
                Alert(mRMA ? Resource.String.logistic_return_title : Resource.String.logistic_locations_button, response.GetLocalizableErrorMessage());
            });
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetTitle(mRMA ? Resource.String.logistic_return_title : Resource.String.logistic_locations_button);
        }

        private LocationsAdapter Locations
        {
            get { return (LocationsAdapter)mList.Adapter; }
        }

        /// <summary>
        /// Runs on every text change; a query that is empty after trimming restores the snapshot
        /// instead of filtering.
        /// </summary>
        private async void OnSearch(object sender, Android.Text.TextChangedEventArgs e)
        {
            var query = mSearch.Text.Trim();
            if (string.IsNullOrEmpty(query))
                Locations.RestoreOriginItems();
            else
                await Locations.FilterByQuery(query);
        }

        private void OnLocationClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position indexes the adapter's current, possibly filtered, items.
            var location = Locations.Get(e.Position);
            var intent = new Intent(this, typeof(LogisticAssignActivity));
            intent.PutExtra(LogisticAssignActivity.RMAKey, mRMA);
            intent.PutExtra(LogisticAssignActivity.LocationIdKey, location.Id);
            intent.PutExtra(LogisticAssignActivity.LocationNameKey, location.Name);
            intent.PutExtra(LogisticAssignActivity.LocationAddressKey, location.FullAddress);
            StartActivity(intent);
        }
    }
}
