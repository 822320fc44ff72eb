/*
 * Runs a scan-and-assign screen for one location. Each scanned code is looked up, checked against
 * the expected owner (normal or return mode), and added to a tree under a root model. The root is
 * saved per location after every add, and that saved copy is deleted after a successful submit or
 * an empty exit. The activity reopens itself with the expanded-pack extra to show one node's
 * children, handing that node over through the static ProductCache, so the cache must be set
 * before StartActivity. The file also holds a location list adapter that filters a saved copy of
 * its items, and product info cell types that inflate their layouts and raise click events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using RalviDor.Core;
using Android.OS;
using Android.Content;
using Android.Views;
using System.Threading.Tasks;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// An instance runs in one of two modes chosen by intent extras. Root mode needs a location and
    /// owns mRoot. Expanded-pack mode leaves mRoot null and only lists ProductCache.Children.
    /// LookupView can be set in either mode and removes the edit controls.
    /// </summary>
    [Activity]
    public class LogisticAssignActivity : BaseActivity
    {
        /// <summary>
        /// These keys are read in GetExtras and written by the launch methods below; any caller
        /// starting this activity must use the same names.
        /// </summary>
        public const string RMAKey = "is_rma";
        public const string LocationNameKey = "location_name";
        public const string LocationAddressKey = "location_address";
        /// <summary>
        /// Absent, this extra defaults to 0, which leaves mLocationData null. Root mode reads
        /// mLocationData in InitLayout, SubmitAssignments and ClearCacheAndClose, so it needs a
        /// non-zero id.
        /// </summary>
        public const string LocationIdKey = "location_id";
        public const string ExpandedPackViewKey = "expanded_pack";
        public const string LookupViewKey = "lookup_view";
        public const string SSCCLogisticKey = "mobile_logistic_sscc";
        public const string ScreenTitleKey = "screen_title";

        private ImageView mLeftButton;
        private ImageView mRightButton;
        private ListView mProductList;
        /// <summary>
        /// Return mode flips the owner rule in GetLogisticInfo: the scanned item must belong to
        /// someone other than Settings.ParticipantId.
        /// </summary>
        private bool mRMA = false;
        /// <summary>
        /// While true, OnItemClick ignores taps so that rows can be edited.
        /// </summary>
        private bool mInEditMode = false;
        /// <summary>
        /// Affects only the toolbar title and is forwarded to child screens when true.
        /// </summary>
        private bool mMultipack = false;
        /// <summary>
        /// Takes precedence over TitleResourceId in InitToolbar; OnItemClick also overwrites it
        /// before opening a pack.
        /// </summary>
        private string ScreenTitle { get; set; }
        private bool ExpandedPackView { get; set; }
        private bool LookupView { get; set; }
        private LocationViewModel mLocationData = null;
        /// <summary>
        /// Null in expanded-pack mode; in root mode it starts empty and may be replaced by the
        /// restored backup.
        /// </summary>
        private AssignProductViewModel mRoot = null;
        private View mButtonsContainer;
        /// <summary>
        /// Shared by every instance of this activity; the parent sets it just before launching a
        /// child, and the child reads it once in InitLayout.
        /// </summary>
        public static AssignProductViewModel ProductCache = null;

        /// <summary>
        /// GetExtras must run first, because InitToolbar reads ScreenTitle and mRMA, and InitLayout
        /// reads ExpandedPackView and mLocationData.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ActivityLogisticAssign);

            GetExtras();
            InitToolbar();
            InitLayout();

            if (!ExpandedPackView)
            {
                // Starts the scan loop: each processed lookup calls ScanAndAuthenticate again, so
                // scanning repeats until the scanner returns an empty code or a lookup fails.
                ScanAndAuthenticate(null, null);
            }
        }

        /// <summary>
        /// Uses the ScreenTitle extra when present and otherwise the mode-based resource, then
        /// enables the up arrow, which OnOptionsItemSelected routes to OnBackPressed.
        /// </summary>
        public override void InitToolbar()
        {
            base.InitToolbar();
            if (ScreenTitle != null)
            {
                SupportActionBar.Title = ScreenTitle;
            }
            else
            {
                SupportActionBar.SetTitle(TitleResourceId);
            }
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// Refreshes the list when returning from a child screen that may have edited nodes. The
        /// buttons are shown only when a root exists, so expanded-pack screens keep them hidden.
        /// </summary>
        protected override void OnResume()
        {
            if (!ExpandedPackView && mRoot != null)
                mRoot.CheckEmptyOrSingleNodes();
            ProductListAdapter.NotifyDataSetChanged();
            if (mRoot != null)
                mButtonsContainer.Visibility = ViewStates.Visible;
            base.OnResume();
        }

        /// <summary>
        /// Expanded-pack screens just pop back. The root screen must not drop scans silently, so it
        /// either asks to submit or clears the backup and closes.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ExpandedPackView)
            {
                base.OnBackPressed();
            }
            else
            {
                // Leaving with unsaved scans asks for confirmation first. The positive action
                // submits them; a successful submit deletes the saved backup and closes.
                if ( (mRoot != null) && mRoot.HasChildren) {
                    // If the user cancels, nothing happens and the screen stays open with the
                    // backup intact.
                    Alert(TitleResourceId, mRMA ? Resource.String.logistic_search_backUnsaved_RMA : Resource.String.logistic_search_backUnsaved, Resource.String.common_action_submit, Resource.String.common_cancel_button, () => SubmitAssignments(null, null), null);
                }
                else
                {
                    // Reached with an empty root, so deleting the backup loses no scans.
                    ClearCacheAndClose();
                }
            }
        }

        /// <summary>
        /// Maps the toolbar home button to the same confirmation flow as the hardware back key.
        /// Returns true for every item, marking all of them as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
            }
            return true;
        }

        /// <summary>
        /// Copies all mode flags and location fields from the intent; a missing boolean extra
        /// counts as false and a missing string as null.
        /// </summary>
        private void GetExtras()
        {
            mRMA = Intent.GetBooleanExtra(RMAKey, false);
            ExpandedPackView = Intent.GetBooleanExtra(ExpandedPackViewKey, false);
            LookupView = Intent.GetBooleanExtra(LookupViewKey, false);
            mMultipack = Intent.GetBooleanExtra(SSCCLogisticKey, false);
            ScreenTitle = Intent.GetStringExtra(ScreenTitleKey);

            int locationId = Intent.GetIntExtra(LocationIdKey, 0);
            string locationName = Intent.GetStringExtra(LocationNameKey);
            string locationAddress = Intent.GetStringExtra(LocationAddressKey);

            // A location model is built only for a non-zero id, so name and address are ignored
            // without an id.
            if (locationId != 0)
            {
                mLocationData = new LocationViewModel()
                {
                    Id = locationId,
                    Name = locationName,
                    Address = locationAddress
                };
            }
        }

        /// <summary>
        /// Wires the list, header and buttons for the current mode. The button container starts
        /// hidden and is shown once a scan succeeds, on resume with a root, or when editing
        /// finishes in root mode.
        /// </summary>
        private void InitLayout()
        {
            mButtonsContainer = FindViewById(Resource.Id.container_buttons);
            mButtonsContainer.Visibility = ViewStates.Gone;

            // setup adapter
            mProductList = FindViewById<ListView>(Resource.Id.list);
            LogisticProductAdapter listAdapter = new LogisticProductAdapter();
            // Keeps the total-count label in step with the adapter's collection.
            listAdapter.CollectionChanged += UpdateTotalCount;
            mProductList.Adapter = listAdapter;
            mProductList.ItemClick += OnItemClick;

            TextView name = FindViewById<TextView>(Resource.Id.textview_header_location_name);
            TextView address = FindViewById<TextView>(Resource.Id.textview_header_location_address);


            if (ExpandedPackView)
            {
                // Shows the node the parent stored in ProductCache and hides the location header,
                // which is not passed to child screens.
                ProductListAdapter.UpdateListItems(ProductCache.Children);
                name.Visibility = address.Visibility = ViewStates.Gone;
            }
            else
            {
                // An empty root lets scans be added immediately, before the asynchronous backup
                // restore completes.
                mRoot = new AssignProductViewModel();
                mRoot.Children = new List<AssignProductViewModel>();
                ProductListAdapter.UpdateListItems(mRoot.Children);
                name.Text = mLocationData.Name;
                address.Text = mLocationData.Address;
                CheckForBackup();
            }

            mRightButton = FindViewById<ImageView>(Resource.Id.button_edit);
            // Lookup screens get no edit button, and mLeftButton is never looked up, so the edit
            // handlers are not wired.
            if (LookupView)
            {
                mRightButton.Visibility = ViewStates.Gone;
            }
            else
            {
                // The left button always finishes editing as a cancel, and the right button
                // toggles between EditStart and EditFinish.
                mLeftButton = FindViewById<ImageView>(Resource.Id.button_cancel);
                mLeftButton.Click += EditFinish;
                mRightButton.Click += EditStart;
            }

            // Both buttons are wired in every mode, but in expanded-pack mode their container
            // stays hidden.
            FindViewById(Resource.Id.scan).Click += ScanAndAuthenticate;
            FindViewById(Resource.Id.submit).Click += SubmitAssignments;
        }

        private void CheckForBackup()
        {
            // Restores a list saved earlier for this location. The continuation runs off the UI
            // thread, so the root and the adapter update are marshalled back. Faults and a null
            // result keep the empty root set up in InitLayout.
            AssignProductList.GetModelByLocationId(mLocationData.Id).ContinueWith(t =>
            {
                // Result is read only when the task did not fault, because reading Result on a
                // faulted task throws.
                if (t.Exception == null && t.Result != null)
                {
                    RunOnUiThread(() =>
                    {
                        mRoot = t.Result;
                        ProductListAdapter.UpdateListItems(mRoot.Children);
                    });
                }
            });
        }

        /// <summary>
        /// Swaps the right button's handler so the same button ends editing, shows the cancel
        /// button, and hides submit and scan while editing.
        /// </summary>
        private void EditStart(object sender, EventArgs e)
        {
            mInEditMode = true;
            mRightButton.SetImageResource(Resource.Drawable.icon_done);
            mRightButton.Click -= EditStart;
            mRightButton.Click += EditFinish;
            mLeftButton.Visibility = ViewStates.Visible;
            ProductListAdapter.ChangeEditMode(true, false);
            mButtonsContainer.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Restores the pencil icon and the EditStart handler. The adapter receives true only when
        /// the left (cancel) button raised the event.
        /// </summary>
        private void EditFinish(object sender, EventArgs e)
        {
            mInEditMode = false;
            mRightButton.SetImageResource(Resource.Drawable.ic_edit_pencil);
            mRightButton.Click -= EditFinish;
            mRightButton.Click += EditStart;
            mLeftButton.Visibility = ViewStates.Gone;
            ProductListAdapter.ChangeEditMode(false, sender.Equals(mLeftButton));

            // Expanded-pack screens never show the action buttons.
            if (!ExpandedPackView)
                mButtonsContainer.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Valid only after InitLayout has set the adapter; every list update goes through this
        /// cast.
        /// </summary>
        private LogisticProductAdapter ProductListAdapter
        {
            get
            {
                return (LogisticProductAdapter)mProductList.Adapter;
            }
        }

        /// <summary>
        /// Handles a tap on a row in one of three ways. A node with children opens an expanded-pack
        /// screen. A leaf with attached info opens it directly. A leaf without info is first looked
        /// up by its displayed barcode, and ProductInfoSuccess then opens the result.
        /// </summary>
        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (mInEditMode)
                return;

            AssignProductViewModel product = ProductListAdapter.Get(e.Position);
            if (product.HasChildren)
            {
                if (product.ProductInfo != null)
                {
                    // The field keeps this title, so a later tap on a pack whose ProductInfo is
                    // null passes the previous multipack title along.
                    ScreenTitle = string.Format("Multipack #{0}", product.ProductInfo.MultipackId);
                }
                LaunchExpandedPackView(product);
            }
            else
            {
                if (product.ProductInfo != null)
                    LaunchProductInfoView(product.ProductInfo);
                else
                {
                    var item = new LogisticInfo {Databar = product.DisplayedBarcode};
                    ShowProgressDialog();
                    item.Get(ProductInfoSuccess, AuthenticateErrorCallback);
                }
            }
        }

        /// <summary>
        /// Child screens inherit LookupView and return mode; the node itself travels through the
        /// static cache, not the intent.
        /// </summary>
        private void LaunchExpandedPackView(AssignProductViewModel product)
        {
            ProductCache = product;
            var intent = new Intent(this, typeof(LogisticAssignActivity));
            intent.PutExtra(ExpandedPackViewKey, true);
            intent.PutExtra(LookupViewKey, LookupView);
            intent.PutExtra(RMAKey, mRMA);
            intent.PutExtra(ScreenTitleKey, ScreenTitle);
            if (mMultipack)
            {
                intent.PutExtra(SSCCLogisticKey, true);
            }
            StartActivity(intent);
        }

        /// <summary>
        /// A response with multipack data is flattened and shown as a one-node lookup-only pack
        /// screen; an empty pack opens nothing. Any other response goes to ProductInfoActivity
        /// through AitApplication.LastAuthentication.
        /// </summary>
        private void LaunchProductInfoView(LogisticInfoResponse productInfo)
        {
            if (productInfo.MultipackInfo != null)
            {
                productInfo = MultiLevelConverter(productInfo.MultipackInfo);
                if (productInfo.Barcodes.Count == 0)
                    return;
                AitApplication.LastAuthentication = productInfo;

                AssignProductViewModel newSingleItem = new AssignProductViewModel()
                {
                    Children = new List<AssignProductViewModel>()
                };
                // Builds the node through the same AddNewProduct path as scanning. Children[0]
                // relies on this call having added a node to the freshly created empty list.
                newSingleItem.AddNewProduct(string.Empty, productInfo);
                ProductCache = newSingleItem.Children[0];
                var intent = new Intent(this, typeof (LogisticAssignActivity));
                intent.PutExtra(ExpandedPackViewKey, true);
                // Lookup is always forced on here, and return mode is not forwarded, so the child
                // shows only the default or multipack title.
                intent.PutExtra(LookupViewKey, true);

                if (mMultipack)
                {
                    intent.PutExtra(SSCCLogisticKey, true);
                }
                StartActivity(intent);
            }
            else
            {
                // ProductInfoActivity picks up the response from this static property rather than
                // from the intent.
                AitApplication.LastAuthentication = productInfo;
                var intent = new Intent(this, typeof (ProductInfoActivity));
                intent.PutExtra("mobile_logistic", true);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Lookup callbacks may arrive off the UI thread, so dialog and navigation work is
        /// marshalled back.
        /// </summary>
        private void ProductInfoSuccess(LogisticInfoResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                LaunchProductInfoView(response);
            });
        }

        /// <summary>
        /// In expanded-pack mode mRoot is null, so this only shows the empty-order toast. In root
        /// mode it converts the tree to the API model, stamps the location id, and hands the result
        /// to AssignSuccessCallback or AssignErrorCallback.
        /// </summary>
        private void SubmitAssignments(object sender, EventArgs e)
        {
            //check before submitting
            if (mRoot == null || !mRoot.HasChildren)
            {
                ShowToastMessage(Resource.String.assign_empty_order_toast);
                return;
            }

            ShowProgressDialog();
            AssignProductModel model = mRoot.ToApiModel();
            model.LocationId = mLocationData.Id;
            model.Assign(AssignSuccessCallback, AssignErrorCallback);
        }

        /// <summary>
        /// async void is used because this also serves as a click handler; the awaited scan result
        /// is passed on unchanged, including null or empty.
        /// </summary>
        private async void ScanAndAuthenticate(object sender, EventArgs e)
        {
            var ait = new AitScanner();
            string scanResult = await ait.ScanAsync(this);
            GetLogisticInfo(scanResult);
        }

        /// <summary>
        /// A null or empty code stops the scan loop here without a request.
        /// </summary>
        private void GetLogisticInfo(string code)
        {
            if (string.IsNullOrEmpty(code))
                return;

            RunOnUiThread(ShowProgressDialog);

            new LogisticInfo { Databar = code }.Get(response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                // Any response that is not a plain databar is rebuilt from its MultipackInfo, so
                // the checks below see the flattened owner and barcodes.
                if (response.ItemType != LogisticItemType.Databar)
                    response = MultiLevelConverter(response.MultipackInfo);

                //check if authentication for third party, when owner expected
                if (!mRMA && response.OwnerId != Settings.ParticipantId)
                    ShowToastMessage(Resource.String.order_wrongOwner);
                else if (mRMA && response.OwnerId == Settings.ParticipantId)
                    ShowToastMessage(Resource.String.logistic_return_wrongOwner);
                else if (response.ItemType == LogisticItemType.Multipack && !mRMA && response.Barcodes.Count == 0)
                    ShowToastMessage(Resource.String.order_emptyMultipack);
                else if (response.ItemType == LogisticItemType.Multipack && mRMA && response.Barcodes.Count == 0)
                    ShowToastMessage(Resource.String.logistic_return_emptyMultipack);
                else if (mRoot.AddNewProduct(code, response))
                {
                    mButtonsContainer.Visibility = ViewStates.Visible;
                    ProductListAdapter.NotifyDataSetChanged();
                    // Saves the whole tree after every accepted scan, so a restart restores it
                    // through CheckForBackup.
                    AssignProductList.InsertOrUpdate(mLocationData.Id, mRoot);
                    ShowToastMessage(Resource.String.assign_authenticated_toast);
                }
                else
                {
                    ShowToastMessage(Resource.String.assign_already_added_toast);
                }
                // Restarts the scanner after every handled response, including rejected ones; the
                // error callback does not restart it, which ends the loop.
                ScanAndAuthenticate(null, null);
            }), AuthenticateErrorCallback);
        }

        /// <summary>
        /// Only MultipackId, OwnerId, OwnerName and Barcodes are set; every other response field
        /// keeps its default. The barcode list is new, so adding or removing items later leaves
        /// info.Barcodes unchanged.
        /// </summary>
        public static LogisticInfoResponse MultiLevelConverter(SSCCInfo info)
        {
            var converted = new LogisticInfoResponse()
                {
                    MultipackId = info.MultipackId,
                    OwnerId = info.OwnerId,
                    OwnerName = info.OwnerName
                };
            var barcodes = new List<BarcodeModel>();
            foreach (var barcodeModel in info.Barcodes)
            {
                barcodes.Add(barcodeModel);
            }
            converted.Barcodes = barcodes;
            return converted;
        }

        /// <summary>
        /// Shared failure path for scan lookups and row lookups; it ends the scan loop and shows
        /// the server's localized message.
        /// </summary>
        private void AuthenticateErrorCallback(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                Alert(Resource.String.error_noResultsFound, response.GetLocalizableErrorMessage());
            });
        }

        /// <summary>
        /// Fills the {n} placeholder of the label resource with the adapter's total. For example, a
        /// text such as "Scans: {n}" with a TotalCount of 3 becomes "Scans: 3".
        /// </summary>
        private void UpdateTotalCount(object sender, EventArgs e)
        {
            string totalScans = Resources.GetString(Resource.String.activity_logistic_assign_scans); 
            totalScans = totalScans.Replace("{n}", ProductListAdapter.TotalCount.ToString());
            FindViewById<TextView>(Resource.Id.title_count_label).Text = totalScans;
        }

        /// <summary>
        /// An error response shows an alert and leaves the screen and its backup in place. On
        /// success, the alert's dismiss handler deletes the backup and closes the screen.
        /// </summary>
        private void AssignSuccessCallback(AssignProductResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                if (response.ContainsError)
                {
                    Alert(TitleResourceId, mRMA ? Resource.String.logistic_return_emptyMultipack : Resource.String.order_emptyMultipack);
                }
                else
                {
                    Alert(TitleResourceId, mRMA ? Resource.String.logistic_submitRMA_success : Resource.String.assign_submit_success, (s, e) => ClearCacheAndClose());
                }
            });
        }

        /// <summary>
        /// Transport or server failures keep the list and its backup, so the user can submit again.
        /// </summary>
        private void AssignErrorCallback(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                Alert(TitleResourceId, response.GetLocalizableErrorMessage());
            });
        }

        /// <summary>
        /// Reached only from the root screen, because it needs mLocationData for the backup key.
        /// </summary>
        private void ClearCacheAndClose()
        {
            AssignProductList.Delete(mLocationData.Id);
            Finish();
        }

        /// <summary>
        /// Return mode outranks multipack, and multipack outranks the default title.
        /// </summary>
        private int TitleResourceId
        {
            get
            {
                if (mRMA)
                    return Resource.String.logistic_return_title;
                if (mMultipack)
                    return Resource.String.logistic_multipack_title;
                return Resource.String.logistic_title;
            }
        }

        private void ShowToastMessage(int messageId)
        {
            Toast.MakeText(this, messageId, ToastLength.Short).Show();
        }
    }

    /// <summary>
    /// Shows locations from mItems. FilterByQuery searches mOriginItems, so SaveOriginItems must
    /// run before filtering, and RestoreOriginItems brings the saved list back.
    /// </summary>
    public class LocationsAdapter : BaseAdapter
    {
        private List<LogisticLocationModel> mItems = new List<LogisticLocationModel>();
        private List<LogisticLocationModel> mOriginItems;
        private List<FuzzyString.FuzzyStringComparisonOptions> mComparisonOptions;

        /// <summary>
        /// Always returns null; callers use Get for the typed model.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The row id is only as stable as the model's GetHashCode.
        /// </summary>
        public override long GetItemId(int position)
        {
            return mItems[position].GetHashCode();
        }

        /// <summary>
        /// Padding is applied only to newly inflated rows; recycled rows already carry it, and only
        /// their texts are rebound.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Get(position);

            if (convertView == null) // no view to re-use, create new
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_location, null, false);
                int listItemPadding = parent.Context.Resources.GetDimensionPixelSize(Resource.Dimension.margin_base);
                convertView.SetPadding(0, listItemPadding, 0, listItemPadding);
            }
            TextView title = ViewHolder.Get<TextView>(convertView, Resource.Id.title);
            TextView address = ViewHolder.Get<TextView>(convertView, Resource.Id.details);
            title.Text = item.Name;
            address.Text = item.FullAddress;
            return convertView;
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        /// <summary>
        /// Copies the sequence, so later changes to the caller's collection do not reach the
        /// adapter.
        /// </summary>
        public void UpdateListItems(IEnumerable<LogisticLocationModel> newItems)
        {
            mItems = new List<LogisticLocationModel>(newItems);
            NotifyDataSetChanged();
        }

        public LogisticLocationModel Get(int position)
        {
            return mItems[position];
        }

        /// <summary>
        /// Snapshots the current list so filtering and restoring can work from it.
        /// </summary>
        public void SaveOriginItems()
        {
            mOriginItems = new List<LogisticLocationModel>(mItems);
        }

        /// <summary>
        /// Does nothing until SaveOriginItems has run.
        /// </summary>
        public void RestoreOriginItems()
        {
            if (mOriginItems != null)
                UpdateListItems(mOriginItems);
        }

        /// <summary>
        /// Matching runs on a worker thread, and resultList is read only after the await. An item
        /// matches when its name or full address is fuzzy-equal to the query at Strong tolerance,
        /// or contains it case-insensitively. An empty query matches every item, because every
        /// string contains the empty string.
        /// </summary>
        public async Task FilterByQuery(string queryString)
        {
            var resultList = new List<LogisticLocationModel>();
            var tolerance = FuzzyString.FuzzyStringComparisonTolerance.Strong;
            await Task.Run(() =>
            {                
                foreach (var location in mOriginItems)
                {
                    var loweredQuery = queryString.ToLowerInvariant();
                    if (FuzzyString.ComparisonMetrics.ApproximatelyEquals(location.Name, queryString, ComparisonOptions, tolerance) ||
                        location.Name.ToLowerInvariant().Contains(loweredQuery) ||
                        FuzzyString.ComparisonMetrics.ApproximatelyEquals(location.FullAddress, queryString, ComparisonOptions, tolerance) ||
                        location.FullAddress.ToLowerInvariant().Contains(loweredQuery))
                        resultList.Add(location);
                }
            });
            UpdateListItems(resultList);
        }

        /// <summary>
        /// Built once on first use and reused by every later filter call.
        /// </summary>
        public List<FuzzyString.FuzzyStringComparisonOptions> ComparisonOptions
        {
            get
            {
                if (mComparisonOptions == null)
                {
                    mComparisonOptions = new List<FuzzyString.FuzzyStringComparisonOptions>();
                    mComparisonOptions.Add(FuzzyString.FuzzyStringComparisonOptions.UseLongestCommonSubsequence);
                    mComparisonOptions.Add(FuzzyString.FuzzyStringComparisonOptions.UseLongestCommonSubstring);
                    mComparisonOptions.Add(FuzzyString.FuzzyStringComparisonOptions.UseJaroWinklerDistance);
                }
                return mComparisonOptions;
            }
        }
    }

    #region CellTypes

    /// <summary>
    /// Renders one authentication result: an icon and text chosen from the status, an optional
    /// recall link that raises RecallExpertClick, and a re-run hint shown for already-authenticated
    /// products.
    /// </summary>
    public class AuthenticationStatusCell : ProductInfoCell
    {
        private AitResponseStatus mStatus;
        private ProductInfo mRecallExpertInfo;

        public event EventHandler<ProductInfo> RecallExpertClick;

        public AuthenticationStatusCell(AitResponseStatus status)
        {
            mStatus = status;
        }

        public override CellType Type
        {
            get
            {
                return CellType.AuthenticationStatus;
            }
        }

        /// <summary>
        /// Must be called before the view is inflated, because GetView checks this field only when
        /// it creates the view.
        /// </summary>
        public void AddRecallExpert(ProductInfo recallExpertInfo)
        {
            mRecallExpertInfo = recallExpertInfo;
        }

        /// <summary>
        /// All binding happens when the view is first inflated; a recycled convertView is returned
        /// as it is.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ar_prodtemplateauthresult, parent, false);
                ImageView icon = ViewHolder.Get<ImageView>(convertView, Resource.Id.image_view);
                TextView title = ViewHolder.Get<TextView>(convertView, Resource.Id.title);
                TextView comment = ViewHolder.Get<TextView>(convertView, Resource.Id.description);

                View reRunAuthenticationContainer = ViewHolder.Get<View>(convertView, Resource.Id.re_run_authentication_container);
                TextView reRunAuthenticationDescription = ViewHolder.Get<TextView>(reRunAuthenticationContainer, Resource.Id.status_description);

                View recallExpertLink = ViewHolder.Get<View>(convertView, Resource.Id.recall_link_layer);

                SetIcon(icon);
                SetTitle(title, comment); 
                
                if (mRecallExpertInfo != null)
                {
                    recallExpertLink.Visibility = ViewStates.Visible;
                    // The handler reads mRecallExpertInfo at tap time and raises the event only
                    // when someone has subscribed.
                    recallExpertLink.Click += (sender, e) =>
                    {
                        if (RecallExpertClick != null)
                            RecallExpertClick(this, mRecallExpertInfo);
                    };
                }
                else
                {
                    recallExpertLink.Visibility = ViewStates.Gone;
                }

                if (mStatus == AitResponseStatus.ProductAlreadyAuthenticated)
                {
                    reRunAuthenticationContainer.Visibility = ViewStates.Visible;;
                    // Wraps the button label in bold tags and puts it into the {0} slot of the
                    // description; Html.FromHtml then turns the tags into styled text.
                    string btnTitle = string.Format("<b>{0}</b>", convertView.Context.Resources.GetString(Resource.String.re_run_authentication_button));
                    string descriptionText = convertView.Context.Resources.GetString(Resource.String.re_run_authentication_description);
                    string resultText = descriptionText.Replace("{0}",btnTitle);
                    reRunAuthenticationDescription.TextFormatted = Android.Text.Html.FromHtml(resultText);
                }
                else
                {
                    reRunAuthenticationContainer.Visibility = ViewStates.Gone;
                }
                
            }
            return convertView;
        }

        /// <summary>
        /// Invalid-format, pre-release (both kinds) and recalled statuses get their own icons;
        /// every other status shows the authenticated icon.
        /// </summary>
        void SetIcon(ImageView iconView)
        {
            if (mStatus == AitResponseStatus.ProductAuthenticatedInvalidFormat)
            {
                iconView.SetImageResource(Resource.Drawable.icon_status_blacklisted);
            }
            else if (mStatus == AitResponseStatus.ProductAuthenticatedPreRelease || 
                mStatus == AitResponseStatus.ProductAuthenticatedPreReleaseExpired)
            {
                iconView.SetImageResource(Resource.Drawable.icon_status_prerelease);
            }
            else if (mStatus == AitResponseStatus.Recalled)
            {
                iconView.SetImageResource(Resource.Drawable.icon_status_recall);
            }
            else
            {
                iconView.SetImageResource(Resource.Drawable.icon_status_authenticated);
            }
        }

        /// <summary>
        /// Any status not listed here leaves both text views as the layout inflated them.
        /// </summary>
        void SetTitle(TextView titleView, TextView commentView)
        {
            if (mStatus == AitResponseStatus.ProductAlreadyAuthenticated ||
                mStatus == AitResponseStatus.ProductEcpirationDate || mStatus == AitResponseStatus.ProductNotAuthenticated)
            {
                titleView.SetText(Resource.String.auth_result_duplicate_productid_descr);
                commentView.SetText(Resource.String.auth_result_duplicate_productid_descr_details);
            }
            else if (mStatus == AitResponseStatus.ProductAuthenticatedInvalidFormat)
            {
                titleView.SetText(Resource.String.auth_result_blacklisted_format_descr);
                commentView.SetText(Resource.String.auth_result_blacklisted_format_details);
            }
            else if (mStatus == AitResponseStatus.ProductSerialNumberUnknown || mStatus == AitResponseStatus.ProductSerialNumberOutOfRange)
            {
                titleView.SetText(Resource.String.generic_product_unrecognized_authentication);
                commentView.SetText(Resource.String.generic_product_unrecognized_authentication_comment);
            }
            else if (mStatus == AitResponseStatus.ProductAuthenticatedPreRelease || mStatus == AitResponseStatus.ProductAuthenticatedPreReleaseExpired)
            {
                titleView.SetText(Resource.String.auth_result_prerelease_descr);
                commentView.SetText(Resource.String.auth_result_prerelease_details);
            }
            else if (mStatus == AitResponseStatus.Recalled)
            {
                titleView.SetText(Resource.String.auth_result_recall_descr_RE);
                commentView.SetText(Resource.String.auth_result_recall_RE_details);

            }
        }
    }

    /// <summary>
    /// Shows one expert text with an arrow and raises Click with that text's ProductInfo when the
    /// arrow is tapped.
    /// </summary>
    public class ExpertCell : ProductInfoCell
    {
        public ProductInfo ExpertInfo { get; set; }

        public ExpertCell(ProductInfo expertInfo)
        {
            ExpertInfo = expertInfo;
        }

        public override CellType Type
        {
            get
            {
                return CellType.Expert;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_product_info_expert, parent, false);
            }
            TextView contentView = ViewHolder.Get<TextView>(convertView, Resource.Id.description);
            View actionView = ViewHolder.Get<View>(convertView, Resource.Id.arrow);
            contentView.Text = ExpertInfo.Content;
            // Removing the handler of the cell that used this view before keeps exactly one
            // handler on a recycled view, so one tap raises Click once.
            var boundCell = Bind(actionView) as ExpertCell;
            if (boundCell != null)
                actionView.Click -= boundCell.ExpertInfoClick;
            actionView.Click += ExpertInfoClick;
            return convertView;
        }

        /// <summary>
        /// Uses the expert's own id when it has one and otherwise the base value.
        /// </summary>
        public override long ExpertId
        {
            get
            {
                return ExpertInfo.ExpertId ?? base.ExpertId;
            }
        }

        /// <summary>
        /// Raised by ExpertInfoClick with this cell as the sender and ExpertInfo as the argument.
        /// </summary>
        public event EventHandler<ProductInfo> Click;

        void ExpertInfoClick(object sender, EventArgs e)
        {
            if (Click != null)
                Click(this, ExpertInfo);
        }  
    }

    /// <summary>
    /// Shows a social follow button with a reward badge; tapping it opens mFacebookUrl and logs the
    /// follow action.
    /// </summary>
    public class FacebookCell : ProductInfoCell
    {
        private string mFacebookUrl;
        public FacebookCell(string facebookUrl, RewardEventModel rewardEvent) :
            base (rewardEvent)
        {
            mFacebookUrl = facebookUrl;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // The badge and click handler are set up only on inflation, so a recycled view
                // keeps its earlier binding.
                convertView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_product_info_button_social, parent, false);
                Reward.AssignAndUpdateBadge(convertView, Resource.Id.reward_layer);
                ViewHolder.Get<View>(convertView, Resource.Id.link).Click += OpenFacebook;
            }
            return convertView;
        }

        public override CellType Type
        {
            get
            {
                return CellType.SocialButton;
            }
        }

        /// <summary>
        /// GetPackageInfo throws when the package is not installed, so the catch switches to
        /// opening the plain URL. The finally block starts whichever intent was built and logs the
        /// action in both cases.
        /// </summary>
        void OpenFacebook(object sender, EventArgs e)
        {
            Context context = (sender as View).Context;
            Intent intent = null;
            try
            {
                context.PackageManager.GetPackageInfo("com.facebook.katana", 0);
                Android.Net.Uri uri = Android.Net.Uri.Parse("fb://facewebmodal/f?href=" + mFacebookUrl);
                intent = new Intent(Intent.ActionView, uri);
            }
            catch (Exception)
            {
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(mFacebookUrl));
            }
            finally
            {
                context.StartActivity(intent);
                LogActionIfNeeded(context, UserActionType.FollowFacebook, null);
            }
        }
    }

    /// <summary>
    /// mImages is a deferred LINQ query over the passed collection, so ToList, Count and Any each
    /// re-run the filter against its current contents.
    /// </summary>
    public class ImageCarouselCell : ProductInfoCell
    {
        private IEnumerable<ProductInfo> mImages;

        public ImageCarouselCell(IEnumerable<ProductInfo> productInfoCollection)
        {
            // Keeps only entries whose type is links-and-images or carousel image.
            mImages = from p in productInfoCollection where p.TypeCode == ProductInfoType.LinksAndImages || p.TypeCode == ProductInfoType.CarouselImage select p;
        }

        public override CellType Type
        {
            get
            {
                return CellType.ImageCarousel;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.From (parent.Context).Inflate(Resource.Layout.item_product_info_image, parent, false);
                var carousel = ViewHolder.Get<Android.Support.V4.View.ViewPager>(convertView, Resource.Id.viewpager);
                var indicator = ViewHolder.Get<SliderIndicator>(convertView, Resource.Id.indicator_pager);
                var carouselAdapter = new ImageCarouselAdapter();
                carousel.Adapter = carouselAdapter;
                carouselAdapter.AssignImages(mImages.ToList());
                // The page indicator and selection tracking are used only when there is more than
                // one image.
                if (mImages.Count() > 1)
                {
                    indicator.SetViewPager(carousel);
                    carousel.PageSelected += OnImageSelected;
                }
                else
                    indicator.Visibility = ViewStates.Gone;
                // Reports the first page as selected 1000 ms after inflation; later page changes
                // arrive through OnImageSelected.
                new Handler().PostDelayed(() =>
                    {
                        carouselAdapter.OnImageSelected(parent.Context, 0);
                    }, 1000);
            }
            return convertView;
        }

        /// <summary>
        /// True when the query is null or finds no matching entries.
        /// </summary>
        public bool Empty
        {
            get
            {
                return mImages == null || !mImages.Any();
            }
        }

        /// <summary>
        /// Forwards each page change to the carousel adapter, using the pager's context and the new
        /// position.
        /// </summary>
        void OnImageSelected(object sender, Android.Support.V4.View.ViewPager.PageSelectedEventArgs e)
        {
            var viewPager = sender as Android.Support.V4.View.ViewPager;
            if (viewPager != null)
            {
                ((ImageCarouselAdapter)viewPager.Adapter).OnImageSelected(viewPager.Context, e.Position);
            }
        }
    }

    #endregion
}
