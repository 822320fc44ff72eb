/*
 * Lets the user choose a brand from the list the service returns and enter a serial number, then
 * hands both back as the activity result. OnCreate wires the views and requests the brands behind
 * a progress dialog. The success callback fills the list, and a tap stores the chosen Brand. Done
 * then validates the input and finishes with Result.Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// The user picks a brand and types the product's serial number; both are returned as
    /// "brand_id" and "serial_number".
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SerialNumberActivity : BaseActivity
    {
        /// <summary>
        /// Kept in the same order as the list adapter's names, so a row position indexes straight
        /// into it.
        /// </summary>
        private List<Brand> mBrands = new List<Brand>();
        private Brand mBrand;
        private ListView mBrandsList;
        private TextView mSelectedBrand;
        private TextInputLayout mSerialNumber;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_serial_number);
            InitToolbar();

            mBrandsList = FindViewById<ListView>(Resource.Id.brandsList);
            mBrandsList.ItemClick += (sender, e) =>
            {
                // mSelectedBrand is looked up after this handler is attached; that works because
                // the handler only runs on a later tap.
                mBrand = mBrands[e.Position];
                mSelectedBrand.Text = mBrand.Name;
            };
            mSelectedBrand = FindViewById<TextView>(Resource.Id.selectedBrand);
            mSerialNumber = FindViewById<TextInputLayout>(Resource.Id.serialNumber);
            FindViewById(Resource.Id.authenticateBtn).Click += Done;

            ShowProgressDialog();
            ReportModel.GetBrands(GetBrandsSuccess, GetBrandsError);
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.enter_serial_button);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        private void GetBrandsSuccess(BrandsResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // A response without brands shows an empty list instead of failing on null.
                mBrands = response.Brands ?? new List<Brand>();
                mBrandsList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.item_brand, mBrands.Select(b => b.Name).ToList());
            });
        }

        private void GetBrandsError(BaseResponse response)
        {
            HideProgressDialog();
            Alert(Resource.String.error_title, response.GetLocalizableErrorMessage());
        }

        private void Done(object sender, EventArgs e)
        {
            var serialNumber = mSerialNumber.EditText.Text.Trim();
            // When both are missing, the brand message is shown, since the brand is checked first.
            if (mBrand == null || string.IsNullOrEmpty(serialNumber))
            {
                Alert(Resource.String.error_title, mBrand == null ? Resource.String.serial_number_choose_brand : Resource.String.serial_number_required);
                return;
            }
            HideSoftKeyboard();
            var data = new Intent();
            // Stored as a long, so callers must read it with GetLongExtra; the serial number is
            // the trimmed text.
            data.PutExtra("brand_id", (long)mBrand.Id);
            data.PutExtra("serial_number", serialNumber);
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
