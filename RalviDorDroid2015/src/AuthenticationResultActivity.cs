/*
 * Shows the outcome of a product authentication, with the title and message picked from the int
 * extra ait_status. It can offer a button to the product information entry screen and a report
 * form. The form sends a ReportModel built from the last authentication's scan id and the three
 * entered fields. Success shows an alert that closes the activity, and failure shows the error and
 * keeps the form for another try.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Shows an authentication outcome (extra "ait_status"); unless "disable_report" is set the
    /// user may report the product, and with "product_information" enter its information.
    /// "unknown_type" tells why the authenticity is unknown: "barcode" or "place_or_store".
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class AuthenticationResultActivity : BaseActivity
    {
        /// <summary>
        /// Input layouts of the report form, read only when Report runs.
        /// </summary>
        private TextInputLayout mBrand;
        private TextInputLayout mShop;
        private TextInputLayout mProductType;

        private AuthenticationResult Status
        {
            // An absent extra yields None, which falls to the default title and message.
            get { return (AuthenticationResult)Intent.GetIntExtra("ait_status", (int)AuthenticationResult.None); }
        }

        private UnknownType UnknownType
        {
            // Any value other than "barcode", null included, counts as place or store.
            get { return Intent.GetStringExtra("unknown_type") == "barcode" ? UnknownType.Barcode : UnknownType.PlaceOrStore; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_authentication_result);
            InitToolbar();

            // Both ids come from Status; for UnknownAuthenticity the message also depends on
            // UnknownType.
            FindViewById<TextView>(Resource.Id.resultTitle).SetText(TitleId);
            FindViewById<TextView>(Resource.Id.resultMessage).SetText(MessageId);

            var productInfoButton = FindViewById<Button>(Resource.Id.productInfoBtn);
            // The button is shown only when the extra is true; it opens the entry screen for the
            // last scan.
            productInfoButton.Visibility = Intent.GetBooleanExtra("product_information", false) ? ViewStates.Visible : ViewStates.Gone;
            productInfoButton.Click += (sender, e) => StartActivity(typeof(CustomProductInfoPreviewActivity));

            // disable_report hides the whole report section, but its fields and button are still
            // looked up and wired below.
            FindViewById(Resource.Id.reportLayout).Visibility = Intent.GetBooleanExtra("disable_report", false) ? ViewStates.Gone : ViewStates.Visible;
            mBrand = FindViewById<TextInputLayout>(Resource.Id.reportBrand);
            mShop = FindViewById<TextInputLayout>(Resource.Id.reportShop);
            mProductType = FindViewById<TextInputLayout>(Resource.Id.reportProductType);
            FindViewById(Resource.Id.reportBtn).Click += Report;
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.authenticate);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        private int TitleId
        {
            get
            {
                switch (Status)
                {
                    case AuthenticationResult.AuthenticationFailed:
                        return Resource.String.auth_result_failed_title;
                    case AuthenticationResult.UnknownAuthenticity:
                        return Resource.String.auth_result_unknown_title;
                    case AuthenticationResult.UnknownGDTI:
                        return Resource.String.auth_result_unknown_gdti_title;
                    case AuthenticationResult.UnknownBapUser:
                        return Resource.String.auth_result_bap_user_title;
                    case AuthenticationResult.BapActivationFailed:
                        return Resource.String.auth_result_bap_failed_title;
                    default:
                        return Resource.String.information_title;
                }
            }
        }

        private int MessageId
        {
            get
            {
                switch (Status)
                {
                    case AuthenticationResult.AuthenticationFailed:
                        return Resource.String.auth_result_failed_message;
                    case AuthenticationResult.UnknownAuthenticity:
                        // Example: UnknownAuthenticity with unknown_type "barcode" gives the
                        // barcode message; any other type gives the place message.
                        return UnknownType == UnknownType.Barcode ? Resource.String.auth_result_unknown_barcode_message : Resource.String.auth_result_unknown_place_message;
                    case AuthenticationResult.UnknownGDTI:
                        return Resource.String.auth_result_unknown_gdti_message;
                    case AuthenticationResult.UnknownBapUser:
                        return Resource.String.register_login_title;
                    case AuthenticationResult.BapActivationFailed:
                        return Resource.String.not_valid_databar_agreement_page;
                    default:
                        // None and any status not listed above fall here.
                        return Resource.String.api;
                }
            }
        }

        private void Report(object sender, EventArgs e)
        {
            // The keyboard is hidden before any alert or progress dialog appears.
            HideSoftKeyboard();
            // Without a last authentication the scan id falls back to 0.
            var model = new ReportModel()
            {
                ScanId = AitApplication.LastAuthentication?.ScanId ?? 0,
                BrandName = mBrand.EditText.Text,
                LocationName = mShop.EditText.Text,
                ProductTypeName = mProductType.EditText.Text
            };
            ValidationError error;
            // IsValid fills error, but the alert shows one fixed empty-fields message whatever the
            // error is.
            if (!model.IsValid(out error))
            {
                Alert(Resource.String.error_title, Resource.String.error_empty_required_fileds);
                return;
            }
            // Both callbacks hide the progress dialog, so every path that shows it also closes it.
            ShowProgressDialog();
            model.Report(response =>
            {
                HideProgressDialog();
                // Finish is passed as the alert's callback, so the activity closes after the
                // success alert rather than at once.
                Alert(Resource.String.info_title_success, Resource.String.report_sent_message, (s, args) => Finish());
            }, response =>
            {
                HideProgressDialog();
                // On failure the entered text stays, so the user can send again.
                Alert(Resource.String.error_title, response.GetLocalizableErrorMessage());
            });
        }
    }
}
