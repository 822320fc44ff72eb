/*
 * Activates a warranty by code for the product last authenticated in the app. Activate rejects an
 * empty code, then builds a PurchaseModel dated now in UTC with no photos, and sends it. On a
 * response, the purchase takes the service's id and status and is recorded locally through
 * UserPurchase.Add before the status is checked.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Activates the warranty of the last authenticated product with the code the user types: the
    /// code goes to the service as a purchase, which accepts or rejects it. Ok is returned once the
    /// warranty is active.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class WarrantyActivationByCodeActivity : BaseActivity
    {
        private EditText mCode;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.warranty_activation_code);
            InitToolbar();
            mCode = FindViewById<EditText>(Resource.Id.warrantyCode);
            FindViewById(Resource.Id.warrantyActivateButton).Click += Activate;
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetTitle(Resource.String.activate_code_btn_title);
        }

        private void Activate(object sender, EventArgs e)
        {
            // Surrounding spaces are trimmed, so a code of only spaces counts as empty.
            var code = mCode.Text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                Alert(Resource.String.activate_code_btn_title, Resource.String.purchase_code_required);
                return;
            }

            HideSoftKeyboard();
            ShowProgressDialog();
            // ScanId, product and brand come from LastAuthentication, which must be set before
            // this screen opens. The warranty length comes from the starting intent, falling back
            // to PurchaseViewModel.DefaultMaxWarranty when absent.
            var purchase = new PurchaseModel
            {
                ScanId = AitApplication.LastAuthentication.ScanId,
                Barcode = AitApplication.LastBarcode,
                ProductName = AitApplication.LastAuthentication.ProductName,
                Brand = AitApplication.LastAuthentication.BrandName,
                PurchaseDate = DateTime.UtcNow.ToShortServerFormat(),
                ActivationCode = code,
                ManufacturerWarranty = Intent.GetIntExtra(PurchaseActivity.ManufacturerWarrantyKey, PurchaseViewModel.DefaultMaxWarranty),
                ReceiptPhotos = new List<string>(),
                ProductPhotos = new List<string>()
            };
            purchase.Purchase(response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                purchase.Id = response.Id;
                purchase.PurchaseStatusName = response.PurchaseStatusName;
                // A rejected purchase is recorded too, since this runs before the status check.
                UserPurchase.Add(purchase);
                if (purchase.PurchaseStatusCode == PurchaseStatus.Rejected)
                {
                    Alert(Resource.String.activate_code_btn_title, Resource.String.warranty_code_rejected);
                    return;
                }
                Alert(Resource.String.purchase_success_title, Resource.String.warranty_code_success, (s, a) =>
                {
                    // The Ok result is set only after the success alert is dismissed; a rejection
                    // or an error leaves the activity open with no result.
                    SetResult(Result.Ok);
                    Finish();
                });
            }), response =>
            {
                HideProgressDialog();
                Alert(Resource.String.activate_code_btn_title, response.GetLocalizableErrorMessage());
            });
        }
    }
}
