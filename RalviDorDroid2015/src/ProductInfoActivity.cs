/*
 * Builds a sticky-header list of product information from the last authentication result, either
 * for the whole product or, when an expert or certificate id arrives in the intent, for that one
 * expert's or certificate's items. OnCreate sets up the toolbar and tab bar, then runs InitLayout
 * on a thread-pool thread. InitLayout picks a filtered ProductInfo collection and hands it to
 * AssignCells, which routes each item into containers, merges them into one cell list and passes
 * it to UpdateListView for the UI thread. Tapping an expert cell or header starts a new instance
 * of this activity for that expert's items.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Stickylistheaders;
using Stickylistheaders.Interfaces;
using Android.Graphics;
using Android.Views;
using RalviDor.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using System.Linq;
using Android.Content;

namespace RalviDor.Droid2015
{
    [Activity]
    public class ProductInfoActivity : BaseActivity, IOnHeaderListClickListener
    {
        /// <summary>
        /// Snapshot of AitApplication.LastAuthentication taken in OnCreate; every collection,
        /// module flag and status check below reads from it, and several methods cast it to
        /// ModulesResponse or LogisticInfoResponse.
        /// </summary>
        private AuthenticateResponse AuthResult;

        /// <summary>
        /// Intent extra keys; OnExpertCellClick writes the expert id, certificate id and expert
        /// name keys when it opens an expert page.
        /// </summary>
        public const string ExpertIdKey = "expert_id";
        public const string CertificateIdKey = "certificate_id";
        public const string ExpertNameKey = "expert_name";
        public const string MobileLogisticKey = "mobile_logistic";
        public const string ViewFromHistoryKey = "view_from_history";

        /// <summary>
        /// Reads the expert id extra and removes it from the intent, so only the first read returns
        /// the id and later reads return null. EmptyId (0) stands for no id, because
        /// OnExpertCellClick writes 0 when the cell has none.
        /// </summary>
        private long? ExtraExpertId {
            get {
                var extractedId = Intent.GetLongExtra (ExpertIdKey, EmptyId);
                if (extractedId == EmptyId) {
                    return null;
                }
                Intent.RemoveExtra (ExpertIdKey);
                return extractedId;
            }
        }

        /// <summary>
        /// Same read-once behaviour as ExtraExpertId, for the certificate id; a certificate page
        /// can arrive with expert id 0 and, for example, certificate id 42, giving null and 42.
        /// </summary>
        private long? ExtraCertificateId {
            get {
                var extractedId = Intent.GetLongExtra (CertificateIdKey, EmptyId);
                if (extractedId == EmptyId) {
                    return null;
                }
                Intent.RemoveExtra (CertificateIdKey);
                return extractedId;
            }
        }

        private bool MobileLogisticMode {
            get {
                return Intent.GetBooleanExtra (MobileLogisticKey, false);
            }
        }

        private bool ViewFromHistory {
            get {
                return Intent.GetBooleanExtra (ViewFromHistoryKey, false);
            }
        }

        /// <summary>
        /// True when not logged in, in mobile-logistic mode or when viewing from history;
        /// AssignCells then clears reward events on each item and AddModulesCells passes null
        /// reward events to its cells.
        /// </summary>
        private bool HideRewardPoints {
            get {
                return !AitApplication.IsLogged || MobileLogisticMode || ViewFromHistory;
            }
        }

        /// <summary>
        /// The expert name passed by OnExpertCellClick, or the ProductInfo string when that extra
        /// is missing or empty.
        /// </summary>
        private string CustomTitle {
            get {
                var expertName = Intent.GetStringExtra (ExpertNameKey);
                if (!string.IsNullOrEmpty (expertName)) {
                    return expertName;
                }
                return Resources.GetString (Resource.String.ProductInfo);
            }
        }

        /// <summary>
        /// Marks an absent id in the intent extras; an id equal to 0 reads back as null.
        /// </summary>
        public const int EmptyId = 0;

        public StickyListHeadersListView mProductInfoListView;
        public ProductInfoAdapter mProductInfoAdapter;
        
        private RewardsTab mRewardsTab;
        public RewardsBroadcastReceiver mPointsReceiver;
        /// <summary>
        /// Request code checked in OnActivityResult.
        /// </summary>
        public const int WarrantyRequest = 2;

        /// <summary>
        /// Static, so it is shared by every instance; when set and the user is logged in,
        /// AssignCells inserts it as an extra text cell.
        /// </summary>
        public static ProductInfo giftsList { get; set; }


        protected override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            SetContentView (Resource.Layout.InfoLayout);

            mProductInfoListView = FindViewById<StickyListHeadersListView> (Resource.Id.productInfoList);

            AuthResult = AitApplication.LastAuthentication;
            InitToolbar ();

            var tabBar = FindViewById<TabBar> (Resource.Id.tabBar);
            tabBar.AddTab (PageType.Purchases, Resource.Drawable.ico_home, Resource.Drawable.ico_home_lit);
            tabBar.AddTab (PageType.LiveChat, Resource.Drawable.ico_live_chat, Resource.Drawable.ico_live_chat_lit);
            tabBar.AddTab (PageType.Ralvidor, Resource.Drawable.ico_scan, Resource.Drawable.ico_scan_lit);
            // The rewards tab starts at zero points when logged out; OnUpdatePoints refreshes it
            // later from Settings.PointsTotal.
            var pointsTotal = AitApplication.IsLogged ?  Settings.PointsTotal : 0;
            mRewardsTab = tabBar.AddTab (PageType.Rewards, Resource.Drawable.ico_rewards, Resource.Drawable.ico_rewards_lit, pointsTotal);
            tabBar.AddTab (PageType.Settings, Resource.Drawable.ico_settings, Resource.Drawable.ico_settings_lit);

            // The points receiver is registered only for logged-in users;
            // UnregisterBroadcastReceiver does nothing when none was registered.
            if (AitApplication.IsLogged) {
                RegisterBroadcastReceiver ();
            }

            // Cell building runs off the UI thread; InitLayout and UpdateListView push each view
            // change back through RunOnUiThread.
            ThreadPool.QueueUserWorkItem (o => { 
                InitLayout ();
            });
        }

        protected override void OnDestroy ()
        {

            UnregisterBroadcastReceiver ();
            mRewardsTab.StopAllUpdates ();
            base.OnDestroy ();
        }

        /// <summary>
        /// On an OK result for WarrantyRequest, logs the register-product or extended-warranty
        /// action with its reward event when the warranty type is Purchase or ExtendedWarranty,
        /// then closes the page. The cast requires the stored authentication to be a
        /// ModulesResponse.
        /// </summary>
        protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Intent data)
        {
            if (requestCode == WarrantyRequest) {
                if (resultCode == Android.App.Result.Ok) {
                    var type = ((ModulesResponse)AuthResult).WarrantyProcessType;
                    if (type == WarrantyProcess.Purchase || type == WarrantyProcess.ExtendedWarranty) {
                        var userActionType = (type == WarrantyProcess.Purchase) ? UserActionType.RegisterProduct : UserActionType.RequestExtendedWarranty;
                        var userRewardEvent = AuthResult.RewardEventForAction (userActionType);
                        ActionHelper.LogWithRewardEvent (ApplicationContext, userActionType, userRewardEvent, true);
                    }


                    Finish ();
                }
            }
        }

        public override void InitToolbar ()
        {
            base.InitToolbar ();
            SupportActionBar.Title = CustomTitle;
            SupportActionBar.SetDisplayHomeAsUpEnabled (true);
        }
        /// <summary>
        /// Cell list built by AssignCells; OnHeaderClick indexes into it by item position.
        /// </summary>
        List<ProductInfoCell> productInfoCells;

        /// <summary>
        /// Runs on a thread-pool thread. The extra getters are read once here because they remove
        /// the ids from the intent; either id being present switches to expert details mode, which
        /// shows only that expert's or certificate's items.
        /// </summary>
        private void InitLayout ()
        {
            RunOnUiThread (() => {
                mProductInfoListView.FilterTouchesWhenObscured = false;
                mProductInfoListView.EmptyView = FindViewById (Resource.Id.emptyProductInfo);
            });

            long? expertId = ExtraExpertId;
            long? certificateId = ExtraCertificateId;
            bool expertDetailsMode = expertId != null || certificateId != null;

            IEnumerable<ProductInfo> productInfoCollection = expertDetailsMode ?
                GetTargetCollection(expertId, certificateId)
                : GetTargetCollection (AuthResult.AitStatus);

            AssignCells (productInfoCollection, expertDetailsMode);
        }

        private void HideWarrantyButton(){
            // Can't hided container by type, because one cell shared among all container-boxes
            var warrantyPosition = mProductInfoAdapter.FirstPositionOf (CellType.ActionButtons);
            var warrantyView = mProductInfoListView.GetChildAt (warrantyPosition - mProductInfoListView.FirstVisiblePosition);
            if (warrantyView != null) {
                warrantyView.FindViewById (Resource.Id.warrantyBadgeView).GetBadgeContainer ().Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Sorts each item into top, expert, insight, details or raw-material containers, adds
        /// module cells where enabled, then merges the containers into productInfoCells.
        /// </summary>
        public virtual void AssignCells (IEnumerable<ProductInfo> productInfoCollection, bool expertDetailsMode)
        {
            var topContainer = new ProductInfoContainer (ContainerType.TopInfo);
            var expertContainer = new ExpertContainer ();
            var productInsightContainer = new ProductInfoContainer (ContainerType.ProductInsight);
            var detailsContainer = new ProductDetailsContainer ();
            var rawMaterialContainer = new ProductInfoContainer (ContainerType.RawMaterials);

            var authenticationStatusCell = new AuthenticationStatusCell(AuthResult.AitStatus);

            // Product name and status rows appear only on the main product page. Outside
            // mobile-logistic mode, a normal status shows the authentication status cell, while an
            // Inactive or LocalMarketingCampaign status shows a ScanDatabarCell only when no item
            // has the ScanDatabar class.
            if (!expertDetailsMode) {
                topContainer.AddCell (new ProductNameCell (AuthResult.ProductName));
                if (!MobileLogisticMode) {
                    if (!ScanDatabarStatus) {
                        topContainer.AddCell (authenticationStatusCell);
                    } else if (productInfoCollection == null || !productInfoCollection.Any(ScanDatabarInfo)) {
                        topContainer.AddCell (new ScanDatabarCell (AuthResult.BrandName));
                    }
                }
            }

            // The image carousel is added in every mode, expert pages included, unless it reports
            // itself empty.
            var carouselCell = new ImageCarouselCell(productInfoCollection);
            if (!carouselCell.Empty) {
                topContainer.AddCell (carouselCell);
            }

            // Logistic mode adds a chain-of-custody cell unless every assignment lacks both a
            // location and a participant.
            if (MobileLogisticMode) {
                var logisticInfoResponse =  (LogisticInfoResponse)AuthResult;
                if(!isChainOfCustofyEmpty(logisticInfoResponse.Assignments)){
                    detailsContainer.AddCell (new ChainOfCustodyCell (logisticInfoResponse.Assignments));
                }
            }

            bool hideRewardPoints = HideRewardPoints;
            foreach (ProductInfo pi in productInfoCollection) {

                // Clearing the reward events here means no cell built from this item shows points.
                if (hideRewardPoints) {
                    pi.RewardEvents = null;
                }

                // Routing: Common-class items with no expert or certificate id, other than the
                // EeErlaucht name and the Tag and ShowBarcode types, go to details; items tied to
                // an expert or certificate go to the expert container; raw-material items become a
                // parsed text cell and skip the rest; everything else defaults to product insight.
                ProductInfoContainer containerMaterial = productInsightContainer;

                if(pi.NameCode != ProductInfoName.EeErlaucht && pi.ClassCode == ProductInfoClass.Common &&
                    pi.TypeCode != ProductInfoType.Tag && pi.TypeCode != ProductInfoType.ShowBarcode 
                    && (!pi.ExpertId.HasValue && !pi.CertificateId.HasValue))
                    containerMaterial = detailsContainer;

                if (pi.ExpertId != null || pi.CertificateId != null) {
                    containerMaterial = expertContainer;
                } else if (pi.ClassCode == ProductInfoClass.RawMaterialInfo) {
                    pi.Content = RawMaterial.ParseRawMeterialFields (pi);
                    rawMaterialContainer.AddCell (new TextCell (pi));
                    continue;
                } 

                // Expert and certificate entries become buttons: recall-class ones on the
                // authentication status cell, the rest in the expert container.
                if (pi.TypeCode == ProductInfoType.Expert || pi.TypeCode == ProductInfoType.Certificate) {
                    if (pi.ClassCode == ProductInfoClass.RecallInfo) {
                        if (authenticationStatusCell != null) {
                            authenticationStatusCell.AddRecallExpert (pi); // Show recall expert button if it set
                            // Removing before adding keeps a single handler subscribed even when
                            // several recall experts are added.
                            authenticationStatusCell.RecallExpertClick -= OnExpertCellClick;
                            authenticationStatusCell.RecallExpertClick += OnExpertCellClick;
                        }
                    } else {
                        expertContainer.AddExpertOrCertificate (pi, OnExpertCellClick);
                    }
                } else if (pi.TypeCode == ProductInfoType.Video) {
                    containerMaterial.AddCell (new VideoCell(pi)); 
                } else if(pi.TypeCode == ProductInfoType.Image) {
                    containerMaterial.AddCell(new ImageCell(pi));
                } else 
                if (pi.TypeCode == ProductInfoType.Text || pi.TypeCode == ProductInfoType.LongText ||
                    pi.TypeCode == ProductInfoType.Link) {
                    // Text, long text and link items of the ProductDetails class get no cell; the
                    // others become text cells in the chosen container.
                    if (pi.ClassCode != ProductInfoClass.ProductDetails) {
                        if (pi.NameCode == ProductInfoName.SerialNumber) {
                            containerMaterial = topContainer; // Move serial number from product details to Product name
                        }
                        // TextCell.ScanId is static and so shared by all text cells.
                        TextCell.ScanId = AuthResult.ScanId;
                        containerMaterial.AddCell (new TextCell (pi));
                        continue;
                    }
                }
                else if(pi.TypeCode == ProductInfoType.NutritionInfo) {
                    // Nutrition info always goes to the product insight container, whatever
                    // containerMaterial was chosen.
                    productInsightContainer.AddCell(new NutritionInfoCell(pi));
                }
                else if(pi.TypeCode == ProductInfoType.Color) {
                    containerMaterial.AddCell(new ColorCell(pi));
                }
            }

            mProductInfoAdapter = new ProductInfoAdapter (BaseContext);
            // Computed before AddModulesCells adds rating and Facebook cells, so it tells whether
            // any product-insight items came from the data; when none did, the adapter gives no
            // cell the ProductInsight header.
            mProductInfoAdapter.IsOnlyModulesCells |= productInsightContainer.Empty; // Only modules.

            if (ModulesEnabled (expertDetailsMode)) {
                AddModulesCells (productInsightContainer, topContainer);
            }

            productInfoCells = new List<ProductInfoCell> ();
            // Merge order sets the on-screen order: top, experts, insight, details, raw materials.
            topContainer.MergeTo (productInfoCells, true);
            expertContainer.MergeTo (productInfoCells, true);
            productInsightContainer.MergeTo (productInfoCells, false); // Don't use sections in expandable container.
            detailsContainer.MergeTo (productInfoCells, true);
            rawMaterialContainer.MergeTo (productInfoCells, true);

            if (ProductInfoActivity.giftsList != null && AitApplication.IsLogged) {
                // At index 3, or at the end of a shorter list (an expert's details).
                productInfoCells.Insert (Math.Min (3, productInfoCells.Count), new TextCell (giftsList));  // Insert gift Cells after average score

                // The post is started without awaiting, so list building continues at once.
                Task.Factory.StartNew (async () => {
                    await UserAction.PostAndNotWait ();
                });
            }

            if (MobileLogisticMode || ViewFromHistory) {
                productInfoCells.ForEach (pi => pi.Logged = true);
            }

            // The activity is its own header click listener, so OnHeaderClick handles taps on
            // expert headers.
            RunOnUiThread (() => mProductInfoListView.OnHeaderListClickListener = this);
            UpdateListView (mProductInfoAdapter, productInfoCells, expertDetailsMode, productInfoCollection);
        }

        /// <summary>
        /// Sets the adapter's view-type count and header settings, then attaches the adapter and
        /// loads the cells on the UI thread.
        /// </summary>
        public void UpdateListView(ProductInfoAdapter productInfoAdapter, List<ProductInfoCell> productInfoCells, bool expertDetailsMode, IEnumerable<ProductInfo> productInfoCollection){
            if (mProductInfoListView == null) {
                mProductInfoListView = FindViewById<StickyListHeadersListView> (Resource.Id.productInfoList);
            }
            // One view type per CellType name; GetItemViewType returns the cell's CellType as an
            // int, and Android requires that value to stay below this count.
            productInfoAdapter.CellTypeCount = Enum.GetNames(typeof(CellType)).Length;
            // Headers show only where modules are enabled and at least one item is of the
            // ProductInsight, RawMaterialInfo or Expert class; otherwise every cell falls under
            // the None header.
            productInfoAdapter.HeaderVisibile = ModulesEnabled(expertDetailsMode) && productInfoCollection.Any(pi => pi.ClassCode == ProductInfoClass.ProductInsight || pi.ClassCode == ProductInfoClass.RawMaterialInfo || pi.ClassCode == ProductInfoClass.Expert);


            if(AuthResult.ProductInsightColors != null){
                productInfoAdapter.HeaderColor = AuthResult.ProductInsightColors;
            }

            RunOnUiThread ( () => {
                mProductInfoListView.Adapter = productInfoAdapter;
                productInfoAdapter.UpdateListItems(productInfoCells);
            });
        }

        /// <summary>
        /// True for an empty list or when no assignment has either a location or a participant.
        /// </summary>
        private bool isChainOfCustofyEmpty( IList<Assignment> assignments ){
            foreach (var assignment in assignments) {
                if (assignment.Location!=null || assignment.Participant!=null){
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Adds rating and Facebook cells to the insight container and, unless viewing from
        /// history, action buttons to the top container; each reward event is null when
        /// HideRewardPoints holds.
        /// </summary>
        private void AddModulesCells(ProductInfoContainer productInfoContainer, ProductInfoContainer topContainer){
            var hideRewardPoints = HideRewardPoints;

            if (((ModulesResponse)AuthResult).RatingModuleEnabled) {
                var ratingEvent = hideRewardPoints ? null
                    : AuthResult.RewardEventForAction (UserActionType.RateProduct);

                productInfoContainer.AddCell (new RatingCell(AuthResult.ScanId, AitApplication.LastBarcode, ratingEvent));
            }

            if (((ModulesResponse)AuthResult).FacebookModuleEnabled) {
                var facebookEvent = hideRewardPoints ? null
                    : AuthResult.RewardEventForAction (UserActionType.FollowFacebook);

                var fbUrl = ((ModulesResponse)AuthResult).FacebookUrl.Replace(',', '.');
                if (!fbUrl.StartsWith ("http://") && !fbUrl.StartsWith ("https://"))
                    fbUrl = "https://"+fbUrl;

                productInfoContainer.AddCell (new FacebookCell(fbUrl, facebookEvent));
            }

            if (!ViewFromHistory) {
                var warrantyType = ((ModulesResponse)AuthResult).WarrantyProcessType;
                RewardEventModel userRewardEvent = null;

                // Purchase maps to RegisterProduct and any other non-None type to
                // RequestExtendedWarranty, the same mapping OnActivityResult uses.
                if (!hideRewardPoints && warrantyType != WarrantyProcess.None) {
                    UserActionType actionType = (warrantyType == WarrantyProcess.Purchase) ? UserActionType.RegisterProduct : UserActionType.RequestExtendedWarranty;
                    userRewardEvent = AuthResult.RewardEventForAction (actionType);
                }

                // Chat gets a channel id only when the chat module is on; the button cell is added
                // when chat or any warranty process is available, and its last argument is true
                // only for a logged-in user whose scan has no images.
                int? channelId = ((ModulesResponse)AuthResult).ChatModuleEnabled ? 
                    AuthResult.ChannelId : null;
                if(((ModulesResponse)AuthResult).ChatModuleEnabled || warrantyType != WarrantyProcess.None)
                    topContainer.AddCell (new ActionButtonsCell (this, channelId, warrantyType, ((ModulesResponse)AuthResult).MaxWarrantyValue
                        ,((ModulesResponse)AuthResult).MaxExtendedWarrantyValue, userRewardEvent,
                        !AuthResult.HasImages && AitApplication.IsLogged));
            }
        }

        /// <summary>
        /// False on expert pages, for Inactive, LocalMarketingCampaign or KnockOff status, and in
        /// mobile-logistic mode; AssignCells and UpdateListView both depend on it.
        /// </summary>
        private bool ModulesEnabled(bool expertDetailsMode) {
            return !expertDetailsMode 
                && !(ScanDatabarStatus 
                    || AuthResult.AitStatus == AitResponseStatus.KnockOff
                    || MobileLogisticMode);
        }

        private long? ScanId {
            get {
                return AuthResult.ScanId;
            }
        }

        /// <summary>
        /// Main-page items: Common class in logistic mode, ScanDatabar class for Inactive or
        /// LocalMarketingCampaign, recall items for KnockOff, product insight items otherwise.
        /// </summary>
        private IEnumerable<ProductInfo> GetTargetCollection(AitResponseStatus status)
        {
            if (MobileLogisticMode) {
                return CommonCollection ();
            }

            if(status == AitResponseStatus.Inactive || status == AitResponseStatus.LocalMarketingCampaign)
                return ScanDatabarCollection();
            else if(status == AitResponseStatus.KnockOff){
                return RecallCollection();
            }

            return ProductInsightCollection();
        }

        /// <summary>
        /// Items of one expert or certificate page: both ids must match, null matching null, the
        /// expert or certificate entry itself is left out, and only Expert or RecallInfo classes
        /// count. OnExpertCellClick uses the same filter to open a page only when it would have
        /// items.
        /// </summary>
        private IEnumerable<ProductInfo> GetTargetCollection(long? expertId, long? certificateId){
            return AuthResult.ProductInfoCollection
                .FindAll( p => p.ExpertId == expertId && p.CertificateId == certificateId 
                    && p.TypeCode != ProductInfoType.Certificate && p.TypeCode != ProductInfoType.Expert
                    && (p.ClassCode == ProductInfoClass.Expert || p.ClassCode == ProductInfoClass.RecallInfo));
        }

        private IEnumerable<ProductInfo> ProductInsightCollection()
        {
            return AuthResult.ProductInfoCollection
                .FindAll(ProductInsightInfo);
        }

        private IEnumerable<ProductInfo> ExpertCollection(long? expertId){
            return AuthResult.ProductInfoCollection.FindAll( p => p.ExpertId == expertId
                && (p.ClassCode == ProductInfoClass.Expert ||  p.ClassCode == ProductInfoClass.RecallInfo));
        }

        private IEnumerable<ProductInfo> ScanDatabarCollection()
        {
            return AuthResult.ProductInfoCollection
                .FindAll(ScanDatabarInfo);
        }

        private IEnumerable<ProductInfo> RecallCollection()
        {
            return AuthResult.ProductInfoCollection
                .FindAll(RecallInfo);
        }

        private IEnumerable<ProductInfo> CommonCollection()
        {
            return AuthResult.ProductInfoCollection
                .FindAll(CommonInfo);
        }

        private bool ScanDatabarInfo (ProductInfo productInfo)
        {
            return (productInfo.ClassCode == ProductInfoClass.ScanDatabar);
        }

        private bool ScanDatabarAndProductInsightInfo(ProductInfo productInfo){
            return ScanDatabarInfo (productInfo) || ProductInsightInfo (productInfo);
        }

        /// <summary>
        /// Besides insight items, admits Common and raw-material items plus every expert or
        /// certificate entry, so AssignCells can route them into their own containers.
        /// </summary>
        private bool ProductInsightInfo ( ProductInfo productInfo ){
            return productInfo.ClassCode == ProductInfoClass.ProductInsight ||
            productInfo.ClassCode == ProductInfoClass.Common || 
            productInfo.ClassCode == ProductInfoClass.RawMaterialInfo || 
            productInfo.TypeCode == ProductInfoType.Certificate ||
            productInfo.TypeCode == ProductInfoType.Expert;
        }

        /// <summary>
        /// Used for KnockOff status: recall status, product details, and expert or certificate
        /// entries.
        /// </summary>
        private bool RecallInfo (ProductInfo productInfo)
        {
            return productInfo.ClassCode == ProductInfoClass.RecallStatus ||
            productInfo.ClassCode == ProductInfoClass.ProductDetails || 
            productInfo.TypeCode == ProductInfoType.Certificate ||
            productInfo.TypeCode == ProductInfoType.Expert;
        }

        private bool CommonInfo(ProductInfo productInfo){
            return productInfo.ClassCode == ProductInfoClass.Common;
        }

        /// <summary>
        /// True for Inactive or LocalMarketingCampaign, the statuses that show scan-databar content
        /// instead of the normal status cell and modules.
        /// </summary>
        private bool ScanDatabarStatus { 
            get { 
                return (AuthResult.AitStatus == AitResponseStatus.Inactive || AuthResult.AitStatus == AitResponseStatus.LocalMarketingCampaign);
            }
        }

        /// <summary>
        /// Only headers over an ExpertCell react; the tap opens the same details page as tapping
        /// the expert cell.
        /// </summary>
        public void OnHeaderClick(StickyListHeadersListView listView, View header, int itemPosition,
            long headerId, bool currentlySticky){

            if (productInfoCells[itemPosition] is ExpertCell) {
                ProductInfo expertInfo = (productInfoCells[itemPosition] as ExpertCell).ExpertInfo;
                OnExpertCellClick(null, expertInfo);
            }
        }

        /// <summary>
        /// Absent ids are written as EmptyId, which the new instance's extra getters read back as
        /// null; nothing opens when the expert has no items to show.
        /// </summary>
        private void OnExpertCellClick(object sender, ProductInfo pi){
            var expertId = pi.ExpertId;
            var certificateId = pi.CertificateId;

            if (GetTargetCollection (expertId, certificateId).Any()) {
                var expertIntent = new Intent (this, typeof(ProductInfoActivity));
                expertIntent.PutExtra (ExpertIdKey, expertId ?? EmptyId);
                expertIntent.PutExtra (CertificateIdKey, certificateId ?? EmptyId);
                expertIntent.PutExtra (ExpertNameKey, pi.Content);
                StartActivity (expertIntent);
            }
        }

        /// <summary>
        /// The receiver's PointsUpdated event reaches the rewards tab through OnUpdatePoints.
        /// </summary>
        protected void RegisterBroadcastReceiver()
        {                  
            mPointsReceiver = new RewardsBroadcastReceiver ();
            mPointsReceiver.PointsUpdated += OnUpdatePoints;
            RegisterReceiver (mPointsReceiver, RewardsBroadcastReceiver.ActionFilter);
        }

        protected void UnregisterBroadcastReceiver()
        {
            if (mPointsReceiver != null) {
                UnregisterReceiver (mPointsReceiver);	
                mPointsReceiver = null;
            }
        }

        /// <summary>
        /// Reads the total from Settings instead of the event arguments and updates the tab on the
        /// UI thread.
        /// </summary>
        private void OnUpdatePoints(object sender, RewardsBroadcastReceiver.ChangePointsArgs args)
        {
            RunOnUiThread (() => {
                mRewardsTab.SetPoints (Settings.PointsTotal);
            });
        }

    }
}
