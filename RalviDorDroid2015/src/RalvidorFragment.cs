/*
 * Runs the authenticate tab. A scanned code, or a brand and serial number typed in, becomes a
 * request built by AitActivity.GetRalvidorModel, and the response decides which screen opens next.
 * StartScanner opens the scanner and shows scan tips after a short delay. HandleScanAsyncResult
 * then checks location settings and logs the scan before calling Lookup (for the logistic verify
 * button) or Authenticate. AuthenticateSuccess resends a non-final answer from mRalvidorModel a
 * limited number of times, then switches on the status on the UI thread. Follow-up screens report
 * back through OnActivityResult, which finishes the location flow or starts a serial-number
 * request.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using RalviDor.Droid2015.Utilities;

namespace RalviDor.Droid2015
{

    public class RalvidorFragment : BaseFragment
    {
        #region Members
        /// <summary>
        /// Both tip toasts are kept so OnResume can cancel them once the user is back from the
        /// scanner.
        /// </summary>
        Toast mDatamatrixToast;
        Toast mBarcodeToast;
        /// <summary>
        /// Posts ShowScanTips 1.5 s after a scan starts; OnResume removes a pending post so the
        /// tips do not appear after an early return.
        /// </summary>
        Handler mScannerTipsHandler;
        /// <summary>
        /// Static, so it is shared by every instance; holds the last scanned or entered code, which
        /// UserScan.Add saves and AgreementActivity receives.
        /// </summary>
        public static string mScannedCode;
        /// <summary>
        /// True when the scan was started from verifyScanBtn; it selects Lookup instead of
        /// Authenticate and skips the location checks.
        /// </summary>
        private bool mLookup;
        /// <summary>
        /// Retry limit for non-final answers: requestCount goes 0→1→2→3, so a request is sent at
        /// most 4 times (first send plus 3 retries).
        /// </summary>
        private const int maxRequestCount = 3;
        int requestCount { get; set; }
        /// <summary>
        /// The request of the current scan or manual entry; the retry in AuthenticateSuccess sends
        /// it again.
        /// </summary>
        AuthenticateModel mRalvidorModel;
		/// <summary>
		/// Static flag read by OnResume, which clears it and starts the scanner once with a null
		/// sender, so mLookup ends up false.
		/// </summary>
		public static bool ImmediatelyScan;
		/// <summary>
		/// The scan request in flight; Authenticate(string) hands this back instead of starting a
		/// second request while it is not completed.
		/// </summary>
		private Task AuthenticateTask;
        /// <summary>
        /// Guards against opening a second scanner on a double tap; HandleScanAsyncResult clears it
        /// whatever the result.
        /// </summary>
        bool scannerIsRunning;
        #endregion

        #region Instance
        public static RalvidorFragment Instance()
        {
            return new RalvidorFragment();
        }
        #endregion Instance

        #region Fragment
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                View rootView = inflater.Inflate(Resource.Layout.authenticate, container, false);
                // The retry counter starts at zero with the view and again with each scan.
                requestCount = 0;
                return rootView;
            }

            public override void OnActivityCreated(Bundle savedInstanceState)
            {
                base.OnActivityCreated(savedInstanceState);

                AitLocationManager.Instance.RequestLocationIfNeeded(Activity.ApplicationContext);
                InitView();
                // Without this flag OnCreateOptionsMenu is not called for the fragment.
                HasOptionsMenu = true;
            }

            public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
            {
                base.OnCreateOptionsMenu(menu, inflater);
                inflater.Inflate(Resource.Menu.menu_main_settings, menu);

                // Guests get the same menu minus the settings item.
                if (!AitActivity.AitApplication.IsLogged)
                    menu.RemoveItem(Resource.Id.actionSettings);
            }

            /// <summary>
            /// Handles the results of AuthenticationLocationActivity and SerialNumberActivity; any
            /// result other than Ok is ignored.
            /// </summary>
            public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
            {
                if (resultCode == Result.Ok)
                {
                    if (requestCode == (int)ActivityRequestCode.AuthenticationLocation)
                    {
                        // A missing extra reads as 0 and is cast to AuthenticationResult as it is.
                        var result = (AuthenticationResult)data.GetIntExtra("result", 0);
                        if (result == AuthenticationResult.AuthenticationFailed || result == AuthenticationResult.UnknownAuthenticity)
                        {
                            LaunchAuthenticationResultActivity(result, false, false, "place_or_store");
                        }
                        else if (result == AuthenticationResult.Ok)
                        {
                            // The location picked in AuthenticationLocationActivity, read from its
                            // static mSelectedLocation, is written into the Location entry of the
                            // stored LastAuthentication. The saved scan is then updated before the
                            // product screen opens.
                            foreach (var productInfo in AitActivity.AitApplication.LastAuthentication.ProductInfoCollection)
                            {
                                if (productInfo.NameCode == ProductInfoName.Location)
                                {
                                    productInfo.Content = AuthenticationLocationActivity.mSelectedLocation;
                                }
                            }

                            UserScan.Update(AitActivity.AitApplication.LastAuthentication);
                            StartActivity(typeof(ProductInfoActivity));
                        }
                    }
                    else if (requestCode == (int)ActivityRequestCode.SerialNumber)
                    {
                        // A missing brand id reads as 0; the request is still sent.
                        var brandId = data.GetLongExtra("brand_id", 0);
                        var serialNumber = data.GetStringExtra("serial_number");
                        Authenticate(brandId, serialNumber);
                    }
                }
            }

            public override void OnResume()
            {
                base.OnResume();
                // Being resumed means the scanner has closed, so pending and visible tips are
                // dropped.
                if (mScannerTipsHandler != null)
                    mScannerTipsHandler.RemoveCallbacks(ShowScanTips);
                if (mDatamatrixToast != null)
                    mDatamatrixToast.Cancel();
                if (mBarcodeToast != null)
                    mBarcodeToast.Cancel();
                if(ImmediatelyScan)
                {
                    ImmediatelyScan = false;
                    StartScanner(null, null);
                }
            }
        #endregion Fragment

        #region Init View
        void InitView()
            {
                if (Settings.IsMobileLogisticUser)
                {
                    var authenticateView = FindViewById(Resource.Id.authenticateView);
                    var authenticateLayoutParams = (FrameLayout.LayoutParams) authenticateView.LayoutParameters;
                    authenticateLayoutParams.Gravity = GravityFlags.NoGravity;

                    FindViewById(Resource.Id.btns_logistic).Visibility = ViewStates.Visible;

                    var lookupBtn = FindViewById(Resource.Id.lookupBtn);
                    // The lookup and RMA buttons share one handler;
                    // LaunchLogisticLocationsActivity tells them apart by view Id.
                    lookupBtn.Click += LaunchLogisticLocationsActivity;
                    if (Settings.IsRetailerUser)
                    {
                        lookupBtn.Visibility = ViewStates.Gone;
                    }

                    var rmaBtn = FindViewById(Resource.Id.rmaBtn);
                    rmaBtn.Click += LaunchLogisticLocationsActivity;
                    // RMA is hidden for retailers, and for outsource users who are not also
                    // distributors.
                    if (Settings.IsRetailerUser || (Settings.IsOutsourceUser && !Settings.IsDistributorUser))
                    {
                        rmaBtn.Visibility = ViewStates.Gone;
                    }

                    var lookupScanBtn = FindViewById(Resource.Id.verifyScanBtn);
                    // This button also opens the scanner; its Id is what sets mLookup in
                    // StartScanner.
                    lookupScanBtn.Click += StartScanner;
                }

                FindViewById(Resource.Id.scanBtn).Click += StartScanner;
                // Manual entry asks for location, then opens SerialNumberActivity; its brand and
                // serial come back to OnActivityResult under the SerialNumber request code.
                FindViewById(Resource.Id.enterBtn).Click += (sender, e) =>
                {
                    AitLocationManager.Instance.RequestLocationIfNeeded(Context);

                    Intent intent = new Intent(Activity, typeof(SerialNumberActivity));
                    StartActivityForResult(intent, (int)ActivityRequestCode.SerialNumber);
                };
            }

            /// <summary>
            /// Both toasts are built anew on each call and stored so OnResume can cancel them.
            /// </summary>
            private void ShowScanTips()
            {
                mDatamatrixToast = AitToast.Make(Activity, Resource.String.scantips_databar, Resource.Drawable.scan_tip_databar);
                mBarcodeToast = AitToast.Make(Activity, Resource.String.scantips_barcode, Resource.Drawable.scan_tip_barcode);            

                mDatamatrixToast.Show();
                mBarcodeToast.Show();
            }
        #endregion Init View

        #region Authenticate
        /// <summary>
        /// Event handler for the scan buttons and for OnResume. It runs the scanner and hands the
        /// result to HandleScanAsyncResult; a second call while the scanner is open returns at
        /// once.
        /// </summary>
        private async void StartScanner(object sender, EventArgs e)
        {
            if(scannerIsRunning){
                return;
            }
            scannerIsRunning = true;
            // A null sender (from OnResume) or any other button gives false, i.e. authentication.
            mLookup = (sender as View)?.Id == Resource.Id.verifyScanBtn;
            if (!mLookup)
            {
                AitLocationManager.Instance.RequestLocationIfNeeded(Context);
            }

            if (mScannerTipsHandler == null)
                mScannerTipsHandler = new Handler();

            // Delay the 'how to scan' so it shows up nicely on the transition animation
            mScannerTipsHandler.PostDelayed(ShowScanTips, 1500);

            // open scanner
            var scanner = new AitScanner()
            {
                NeedCaptureImage = false
            };
            // The progress dialog is shown before the scanner opens; HandleScanAsyncResult hides it
            // on an empty result.
            RunOnUiThread(AitActivity.ShowProgressDialog);
            var result = await scanner.ScanAsync(Activity);
            HandleScanAsyncResult(result);
        }

        /// <summary>
        /// A null or empty result means no code was read: the dialog is hidden and nothing else
        /// happens. The running flag is cleared first so the scanner can be reopened on every
        /// branch.
        /// </summary>
        private void HandleScanAsyncResult(string result){
            scannerIsRunning = false;
            if(string.IsNullOrEmpty(result)){
                AitActivity.HideProgressDialog();
                return;
            }

            Android.Util.Log.Info("AIT", "found " + result);
            // Refresh location
            AitLocationManager.Instance.StartListener(Application.Context);
            // The location check applies only to authentication; lookups go on without it.
            if (!mLookup && !AitLocationManager.Instance.ReadLocationSettings(Context))
            {
                RunOnUiThread(() =>
                {
                    AitActivity.HideProgressDialog();
                    AitActivity.Alert(Resource.String.information_title, Resource.String.geolocation_not_available_msg2);
                });
                return;
            }
            //anayltics
            UserAction.Log(new UserAction() { ActionType = UserActionType.ScanProduct, Barcode = result });

            AitActivity.ShowProgressDialog();
            AitActivity.AitApplication.LastBarcode = result;
            // The code is stored before the request because the result handlers read mScannedCode
            // later.
            mScannedCode = result;

            if(mLookup){
                Lookup(result);
            }else{
                Authenticate(result);
            }

        }
        
		/// <summary>
		/// Starts a request only when none exists or the last one has completed, resetting
		/// requestCount; otherwise it returns the pending task and the new code is dropped.
		/// Example: a second scan while the first request waits gets the first task back.
		/// </summary>
		public Task Authenticate(string code)
		{
			if (this.AuthenticateTask?.IsCompleted ?? true)
			{
				requestCount = 0;
				this.AuthenticateTask = AuthenticateAsync(code);
			}
			return this.AuthenticateTask;
		}

        async Task AuthenticateAsync(string code)
        {
            // Also stored in mRalvidorModel so that AuthenticateSuccess can resend exactly this
            // request.
            var ralvidorModel = mRalvidorModel = AitActivity.GetRalvidorModel(code);
            
            ValidationError error;
            if (ralvidorModel.IsValid(out error))
            {
                // ContinueWith turns a faulted request into a null response, so the failure
                // reaches AuthenticateSuccess instead of being thrown by the await.
                var response = await ralvidorModel.AuthenticateRequestAsync().ContinueWith(task => task.IsFaulted ? null : task.Result);
                AuthenticateSuccess(response);
            }
            else
            {
                // An invalid code only hides the dialog and logs; the user sees no alert.
                AitActivity.HideProgressDialog();
                Android.Util.Log.Error("AIT", error.ToString());
            }
        }

        /// <summary>
        /// Manual-entry path called from OnActivityResult. Unlike the scan path, it neither checks
        /// nor sets AuthenticateTask, and it shows the progress dialog itself.
        /// </summary>
        void Authenticate(long brandId, string serialNumber)
        {
            AitActivity.ShowProgressDialog();
            AitActivity.AitApplication.LastBarcode = serialNumber;
            mScannedCode = serialNumber;
            requestCount = 0;
            var ralvidorModel = mRalvidorModel = AitActivity.GetRalvidorModel(brandId, serialNumber);
            // The continuation runs on a worker thread, so AuthenticateSuccess posts UI work
            // through RunOnUiThread; a faulted request counts as no response.
            ralvidorModel.AuthenticateRequestAsync().ContinueWith(task => {
               AuthenticateSuccess(task.IsFaulted ? null : task.Result);
            });
        }

        /// <summary>
        /// Receives every authentication response, often on a worker thread, and checks it in a
        /// fixed order: no response, error, non-final answer to retry, then the final status.
        /// </summary>
        void AuthenticateSuccess(AuthenticateResponse response)
        {
            if (response == null)
            {
                AitActivity.HideProgressDialog();
                AitActivity.Alert(Resource.String.error_title, response.GetLocalizableErrorMessage());
                return;
            }

            // A response counts as an error unless AitError is UnknownError and Message is blank.
            if (response.AitError != AitResponseError.UnknownError || !string.IsNullOrWhiteSpace(response.Message))
            {
                AuthenticateError(response);
                return;
            }

            // ScanId -1 means the answer is not final: wait 1 s and send the same request again,
            // up to maxRequestCount times. AuthenticationFailed is never retried.
            if (response.ScanId == -1 && requestCount < maxRequestCount && response.AitStatus != AitResponseStatus.AuthenticationFailed)
            {
				// With the task cleared, a new scan during the wait can start its own request, and
				// that call resets requestCount to 0.
				AuthenticateTask = null;
                // The request is posted one second later; the calling thread is not blocked.
				new Handler(Looper.MainLooper).PostDelayed(() => mRalvidorModel.AuthenticateRequestAsync().ContinueWith(task => AuthenticateSuccess(task.IsFaulted ? null : task.Result)), 1000);
                // The increment happens inside this log call, and it counts up right away, before
                // the delayed resend fires; without it the retry loop would have no bound.
                Android.Util.Log.Info("SnanId Status repeating request ", (++requestCount).ToString());
                return;
            }

            // LastAuthentication is stored before the switch because the screens it opens, and
            // OnActivityResult, read it from there.
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();

                AitActivity.AitApplication.LastAuthentication = response;
                switch (response.AitStatus)
                {
                    case AitResponseStatus.AuthenticationFailed:
                        // A failure that is still non-final gets a plain error alert; a final
                        // failure opens the result screen.
                        if (response.ScanId == -1)
                        {
                            AitActivity.Alert(Resource.String.error_title, Resource.String.error_message);
                        }
                        else
                        {
                            LaunchAuthenticationResultActivity(AuthenticationResult.AuthenticationFailed);
                        }
                    break;
                    case AitResponseStatus.UnknownAuthenticity:
                        // The "barcode" type separates this case from "place_or_store", which the
                        // location flow in OnActivityResult sends.
                        LaunchAuthenticationResultActivity(AuthenticationResult.UnknownAuthenticity, true, true, "barcode");
                    break;
                    // The scan is saved first, then the location picker opens; its answer returns
                    // to OnActivityResult under the AuthenticationLocation code.
                    case AitResponseStatus.ValidSourceResellerNo:
                        LogAuthenticationResult(response);
                        UserScan.Add(mScannedCode, response);

                        var intent = new Intent(Activity, typeof(AuthenticationLocationActivity));
                        StartActivityForResult(intent, (int)ActivityRequestCode.AuthenticationLocation);
                    break;
                    case AitResponseStatus.ValidSourceGtiYes:
                        LogAuthenticationResult(response);
                        UserScan.Add(mScannedCode, response);
                        StartActivity(typeof(GdtiActivity));
                    break;
                    case AitResponseStatus.BapUserError:
                        // BAP failures open the result screen with reporting disabled and no
                        // custom product info.
                        LaunchAuthenticationResultActivity(AuthenticationResult.UnknownBapUser, true, false);
                    break;
                    case AitResponseStatus.BapCodeError:
                        LaunchAuthenticationResultActivity(AuthenticationResult.BapActivationFailed, true, false);
                    break;
                    case AitResponseStatus.BapOk:
                        LogAuthenticationResult(response);
                        var agreementActivityIntent = new Intent(Activity, typeof(AgreementActivity));
                        // The scanned code goes to the agreement screen as an extra.
                        agreementActivityIntent.PutExtra("scanned_databar",mScannedCode);
                        StartActivity(agreementActivityIntent);
                    break;
                    case AitResponseStatus.BapStart:
                        LogAuthenticationResult(response);
                        StartActivity(typeof(ActivityBAAFeatures));
                    break;
                    // Limit statuses only show an alert; nothing is logged or saved.
                    case AitResponseStatus.ScanLimitExceeded:
                        RunOnUiThread(() => {
                            AitActivity.Alert(Resource.String.scan_limit_exceeded_title, Resource.String.scan_limit_exceeded);
                        });
                    break;
                    case AitResponseStatus.SMSLimitExceeded:
                        RunOnUiThread(() => {
                            AitActivity.Alert(Resource.String.scan_limit_exceeded_title, Resource.String.scan_limit_exceeded_sms);
                        });
                    break;
                    // Any status not listed is treated as a valid product: it is logged and saved,
                    // and the product info opens.
                    default:
                        LogAuthenticationResult(response);

                        UserScan.Add(mScannedCode, response);
                        StartActivity(typeof(ProductInfoActivity));
                        break;
                    }
            });
        }

        /// <summary>
        /// Error path for both authentication and Lookup. For an expired or revoked session, logout
        /// runs from the alert's callback, i.e. after the user dismisses it.
        /// </summary>
        void AuthenticateError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
                if (response.AitError == AitResponseError.ExpireSession || response.AitError == AitResponseError.SessionRevoked)
                {
                    AitActivity.Alert(Resource.String.error_title, response.GetLocalizableErrorMessage(), (sender, e) =>
                       {
                           AitActivity.Logout();
                       });
                }
                else
                {
                    AitActivity.Alert(Resource.String.error_title, response.GetLocalizableErrorMessage());
                }
            });
        }

        /// <summary>
        /// Clears the static giftsList first so gifts from an earlier result do not show. For
        /// BapStart the reward is looked up under AgreementAccepted instead, and gifts are filled
        /// only when the reward's ActionType is AuthenticationResult. Any reward found is logged.
        /// </summary>
        void LogAuthenticationResult(AuthenticateResponse response)
        {
            ProductInfoActivity.giftsList = null;
            if (response.RewardEvents != null)
            {
                var reward = response.RewardEventForAction(UserActionType.AuthenticationResult);
                if (response.AitStatus == AitResponseStatus.BapStart)
                {
                    reward = response.RewardEventForAction(UserActionType.AgreementAccepted);
                }

                if (reward != null)
                {
                    if (reward.Gifts != null && reward.ActionType == UserActionType.AuthenticationResult)
                    {
                        ProductInfoActivity.giftsList = new ProductInfo()
                        {
                            Name = Context.GetString(Resource.String.gifts),
                            Content = ActivityBAAFeatures.ConvertGifts(reward.Gifts)
                        };
                    }

                    ActionHelper.LogWithRewardEvent(Activity.ApplicationContext, reward.ActionType, reward, true);
                }
            }
        }

        void Lookup(string code)
        {
            var lookupModel = new LogisticInfo();
            lookupModel.Databar = code;

            ValidationError error;
            if (lookupModel.IsValid(out error))
            {
                // Get calls LookupSuccess or AuthenticateError, which is why both handlers hide
                // the dialog.
                lookupModel.Get(LookupSuccess, AuthenticateError);
            }else{
                AitActivity.HideProgressDialog();
                Android.Util.Log.Wtf("AIT", error.ToString());
            }
        }

        /// <summary>
        /// A Databar item opens product info in logistic mode; any other item type opens the
        /// multipack view.
        /// </summary>
        void LookupSuccess(LogisticInfoResponse response)
        {
            RunOnUiThread(() =>
            {
                AitActivity.HideProgressDialog();
				if (response.ItemType == LogisticItemType.Databar)
				{
					AitActivity.AitApplication.LastAuthentication = response;

					var productIntent = new Intent(Activity, typeof(ProductInfoActivity));
					productIntent.PutExtra("mobile_logistic", true);
					StartActivity(productIntent);
				}
				else
				{
					// When barcodes are present the response is replaced by the converted one, so
					// the screen title uses that response's MultipackId.
					if (response.MultipackInfo.Barcodes != null)
					{
						response = LogisticAssignActivity.MultiLevelConverter(response.MultipackInfo);
					}

					// Children[0] is read right after AddNewProduct, so the code relies on that
					// call adding the product as the first child. It is passed to
					// LogisticAssignActivity through the static ProductCache, not the intent.
					var productModel = new AssignProductViewModel() { Children = new System.Collections.Generic.List<AssignProductViewModel>() };
					productModel.AddNewProduct(string.Empty, response);
					LogisticAssignActivity.ProductCache = productModel.Children[0];

					var expandedIntent = new Intent(Activity, typeof(LogisticAssignActivity));
					expandedIntent.PutExtra("expanded_pack", true);
                    expandedIntent.PutExtra("lookup_view", true);
                    expandedIntent.PutExtra("mobile_logistic_sscc", true);
                    expandedIntent.PutExtra("screen_title", $"Multipack #{response.MultipackId}");
					StartActivity(expandedIntent);
				}
            });
        }

        #endregion Authenticate  

        #region AuthenticationResultActivity
        /// <summary>
        /// Shortcut with report and custom product info off and an empty unknown type.
        /// </summary>
        void LaunchAuthenticationResultActivity(AuthenticationResult resultCode)
        {
            LaunchAuthenticationResultActivity(resultCode, false, false, "");
        }

        void LaunchAuthenticationResultActivity(AuthenticationResult resultCode, bool disableReport , bool enableCustomProductInfo, string unknownType = "")
        {
            var intent = new Intent(Activity, typeof(AuthenticationResultActivity));
            // These extra keys are what AuthenticationResultActivity receives; the status goes as
            // its int value.
            intent.PutExtra("ait_status", (int)resultCode);
            intent.PutExtra("disable_report", disableReport);
            intent.PutExtra("product_information", enableCustomProductInfo);
            intent.PutExtra("unknown_type", unknownType);
            StartActivity(intent);
        }
        #endregion

        #region Logistic Locations
        private void LaunchLogisticLocationsActivity(object sender, EventArgs e)
        {
            // A sender that is not a View opens nothing; the RMA button adds the locations_rma
            // flag.
            var view = sender as View;
            if (view != null)
            {
                var intent = new Intent(Activity, typeof(LogisticLocationsActivity));
                if (view.Id == Resource.Id.rmaBtn)
                {
                    intent.PutExtra("locations_rma", true);
                }
                StartActivity(intent);
            }
        }
        #endregion
    }
}
