/*
 * First step of the purchase flow. It fills the fields from the shared PurchaseViewModel and
 * checks them on Next. Trimmed values are written back only when every check passes, and then the
 * INavigable host moves on. Back discards edits, since it navigates without storing them. The
 * model is set only through Instanse.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// First purchase step: product, brand, purchase date (yyyy-MM-dd), contact e-mail, description
    /// and, for the code-on-pack process, the activation code. Name and brand already known are
    /// shown but not edited.
    /// </summary>
    public class PurchaseCommonInfoFragment : BaseFragment
    {
        private PurchaseViewModel mModel;
        private EditText mProductName;
        private EditText mBrand;
        private EditText mPurchaseDate;
        private EditText mEmail;
        private EditText mDescription;
        private EditText mActivationCode;

        public static PurchaseCommonInfoFragment Instanse(PurchaseViewModel model)
        {
            return new PurchaseCommonInfoFragment { mModel = model };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.purchase_common_info, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var purchase = mModel.Purchase;
            mProductName = FindViewById<EditText>(Resource.Id.purchaseProductName);
            mProductName.Text = purchase.ProductName;
            // Fields the model already has are locked. Name and brand are editable only when the
            // model does not already have them.
            mProductName.Enabled = !mModel.HasProductName;
            mBrand = FindViewById<EditText>(Resource.Id.purchaseBrand);
            mBrand.Text = purchase.Brand;
            mBrand.Enabled = !mModel.HasBrand;
            mPurchaseDate = FindViewById<EditText>(Resource.Id.purchaseDate);
            // Written in the short server format and parsed back with ToShortDate in Next, e.g.
            // "2015-03-07".
            mPurchaseDate.Text = mModel.PurchaseDate.ToShortServerFormat();
            mEmail = FindViewById<EditText>(Resource.Id.purchaseEmail);
            mEmail.Text = purchase.ContactEmail;
            mDescription = FindViewById<EditText>(Resource.Id.purchaseDescription);
            mDescription.Text = purchase.Description;
            mActivationCode = FindViewById<EditText>(Resource.Id.purchaseActivationCode);
            mActivationCode.Text = purchase.ActivationCode;
            // The activation code field appears only in the BySerialNumber process.
            if (mModel.WarrantyProcessType != WarrantyProcess.BySerialNumber)
                mActivationCode.Visibility = ViewStates.Gone;

            FindViewById(Resource.Id.purchaseBackButton).Click += (s, e) => ((INavigable)Activity).PreviousStep();
            FindViewById(Resource.Id.purchaseNextButton).Click += Next;
        }

        private void Next(object sender, EventArgs e)
        {
            // Null when the trimmed text does not parse as a date.
            var date = mPurchaseDate.Text.Trim().ToShortDate();
            // Holds a string resource id, with 0 meaning no error. Only the first failing check is
            // reported, in this order: required fields, date, e-mail, code.
            int error = 0;
            if (string.IsNullOrWhiteSpace(mProductName.Text) || string.IsNullOrWhiteSpace(mBrand.Text))
                error = ValidationError.EmptyRequiredFields.GetLocalizableErrorMessage();
            else if (date == null || date.Value > DateTime.UtcNow)
                error = Resource.String.purchase_invalid_date;
            else if (!string.IsNullOrWhiteSpace(mEmail.Text) && !mEmail.Text.Trim().IsValidEmail())
                error = ValidationError.IncorrectEmailFormat.GetLocalizableErrorMessage();
            else if (mModel.WarrantyProcessType == WarrantyProcess.BySerialNumber && string.IsNullOrWhiteSpace(mActivationCode.Text))
                error = Resource.String.purchase_code_required;
            if (error != 0)
            {
                AitActivity.Alert(Resource.String.purchase_reset_confirmation_title, error);
                return;
            }

            var purchase = mModel.Purchase;
            purchase.ProductName = mProductName.Text.Trim();
            purchase.Brand = mBrand.Text.Trim();
            // date is known to be non-null here, because a null date set an error and returned
            // above.
            mModel.PurchaseDate = date.Value;
            purchase.ContactEmail = mEmail.Text.Trim();
            purchase.Description = mDescription.Text.Trim();
            // In other processes, the purchase's activation code keeps its earlier value.
            if (mModel.WarrantyProcessType == WarrantyProcess.BySerialNumber)
                purchase.ActivationCode = mActivationCode.Text.Trim();
            // A loaded purchase may be submitted again once the user has gone through its data.
            mModel.SubmitNotAllowed = false;
            ((INavigable)Activity).NextStep();
        }
    }
}
