/*
 * Last step of the purchase flow. It shows a read-only line per value, each built from a string
 * template and hidden when the value is empty. The extended warranty line gets a value only in the
 * ExtendedWarranty process and is hidden otherwise. Submit is enabled unless the model's
 * SubmitNotAllowed is set, and the earlier steps clear that flag when the user goes through the
 * data or changes photos.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Last purchase step: what will be submitted, with the warranty end dates; submitting is the
    /// activity's next step. A loaded purchase is submitted again only after the user changed it.
    /// </summary>
    public class PurchaseSummaryFragment : BaseFragment
    {
        private PurchaseViewModel mModel;

        public static PurchaseSummaryFragment Instanse(PurchaseViewModel model)
        {
            return new PurchaseSummaryFragment { mModel = model };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.purchase_summary, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var purchase = mModel.Purchase;
            SetLine(Resource.Id.summaryProductName, Resource.String.purchase_summary_product, purchase.ProductName);
            SetLine(Resource.Id.summaryBrand, Resource.String.purchase_summary_brand, purchase.Brand);
            SetLine(Resource.Id.summaryPurchaseDate, Resource.String.purchase_summary_date, mModel.PurchaseDate.ToShortDate());
            // Hidden when the model has no manufacturer expiration.
            SetLine(Resource.Id.summaryWarranty, Resource.String.purchase_summary_warranty, mModel.ManufacturerWarrantyExpiration);
            SetLine(Resource.Id.summaryExtendedWarranty, Resource.String.purchase_summary_extended_warranty,
                mModel.WarrantyProcessType == WarrantyProcess.ExtendedWarranty ? mModel.ExtendedWarrantyExpiration : null);
            SetLine(Resource.Id.summaryEmail, Resource.String.purchase_summary_email, purchase.ContactEmail);
            SetLine(Resource.Id.summaryDescription, Resource.String.purchase_summary_description, purchase.Description);
            SetLine(Resource.Id.summaryActivationCode, Resource.String.purchase_summary_code, purchase.ActivationCode);
            // The count is never empty, so the photos line always shows, even with "0".
            SetLine(Resource.Id.summaryPhotos, Resource.String.purchase_summary_photos, mModel.TotalImagesCount.ToString());
            // Shown only when the purchase carries a reject reason.
            SetLine(Resource.Id.summaryRejectReason, Resource.String.purchase_summary_reject_reason, purchase.RejectReason);

            FindViewById(Resource.Id.purchaseBackButton).Click += (s, e) => ((INavigable)Activity).PreviousStep();
            var submit = FindViewById(Resource.Id.purchaseSubmitButton);
            // Read once when the view is built.
            submit.Enabled = !mModel.SubmitNotAllowed;
            submit.Click += (s, e) => ((INavigable)Activity).NextStep();
        }

        /// <summary>
        /// An empty value hides its line.
        /// </summary>
        private void SetLine(int viewId, int templateId, string value)
        {
            var view = FindViewById<TextView>(viewId);
            // The template is formatted even for an empty value, and that line is then hidden.
            view.Text = string.Format(GetString(templateId), value);
            view.Visibility = string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible;
        }
    }
}
