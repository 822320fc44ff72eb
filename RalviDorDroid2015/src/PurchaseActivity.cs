/*
 * Runs a multi-step purchase or warranty registration wizard, swapping one fragment per step into
 * the content container. InitViewModel builds the shared PurchaseViewModel in one of two ways: for
 * a new record, from intent extras and the last authentication; otherwise, by loading a stored
 * purchase by id. It then sets the starting step, the toolbar title and the first fragment.
 * NextStep and PreviousStep move through the PurchaseStep values; the last step submits to the
 * server and the first offers to quit. Submit callbacks hop back to the UI thread, update the
 * model and end the activity with an Ok result once the success alert is dismissed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using System;
using Android.Support.V7.App;
using Android.Runtime;
using System.Collections.Generic;
using RalviDor.Core;
using DialogFragment = Android.Support.V4.App.DialogFragment;
using View = Android.Views.View;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Rotation and screen-size changes are handled without recreating the activity, and the
    /// activity is locked to portrait, so the step and model held in fields are kept; the soft
    /// keyboard starts hidden.
    /// </summary>
    [Activity(
        ConfigurationChanges = 
            Android.Content.PM.ConfigChanges.Orientation |
            Android.Content.PM.ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateHidden)]
    public class PurchaseActivity : BaseActivity, INavigable
    {
        /// <summary>
        /// Intent extra keys: a non-zero purchase id opens an existing record, and the other keys
        /// seed a new one.
        /// </summary>
        public const string PurchaseIdKey = "purchase_id";
        public const string PurchaseTypeKey = "purchase_type";
        public const string ManufacturerWarrantyKey = "man_warranty";
        public const string ExtendedWarrantyKey = "ext_warranty";

        /// <summary>
        /// Current wizard position; it changes only in NextStep, PreviousStep and InitViewModel,
        /// each followed by OpenFragment.
        /// </summary>
        private PurchaseStep mCurrentStep;
        private PurchaseViewModel mPurchaseModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.purchase_activity);
            // The toolbar is set up from InitViewModel rather than here because its title depends
            // on the model, which may arrive asynchronously.
            InitViewModel();
        } 

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.purchase_menu, menu);
            // Returning true makes the inflated menu visible.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The up arrow and the close item behave like back and ask for confirmation before
                // leaving.
                case global::Android.Resource.Id.Home:
                case Resource.Id.menu_close:
                    ShowExitDialog();
                    return true;
            }
            return false;
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Any process other than Purchase gets the extended warranty title.
            var titleId = mPurchaseModel.WarrantyProcessType
                       == WarrantyProcess.Purchase
                ? Resource.String.purchase_manufacturer_activity_title
                : Resource.String.purchase_extended_activity_title;
            SupportActionBar.SetTitle(titleId);
        }

        public override void OnBackPressed()
        {
            ShowExitDialog();
        }

        public void InitViewModel()
        {
            var purchaseId = Intent.GetIntExtra(PurchaseIdKey, 0);

            if (purchaseId == 0)
            {
                // Nullable, so a missing extra stays distinct from a passed value of zero.
                int? manufacturerWarranty = Intent.HasExtra(ManufacturerWarrantyKey)
                    ? new int?(Intent.GetIntExtra(ManufacturerWarrantyKey, 0))
                    : null;
                int? extendedWarranty = Intent.HasExtra(ExtendedWarrantyKey)
                    ? new int?(Intent.GetIntExtra(ExtendedWarrantyKey, 0))
                    : null;

                // Without a type extra, the wizard defaults to a plain manufacturer purchase.
                var warrantyProcess = Intent.HasExtra(PurchaseTypeKey)
                    ? (WarrantyProcess) Intent.GetIntExtra(PurchaseTypeKey, 0)
                    : WarrantyProcess.Purchase;


                // A new record is seeded from the last scan stored on the application, with the
                // current date and empty photo lists for the photo steps to fill.
                var purchaseModel = new PurchaseModel
                {
                    ScanId = (int)AitApplication.LastAuthentication.ScanId,
                    Barcode = AitApplication.LastBarcode,
                    ProductName = AitApplication.LastAuthentication.ProductName,
                    Brand = AitApplication.LastAuthentication.BrandName,
                    PurchaseDate = DateTime.UtcNow.ToShortServerFormat(),
                    ReceiptPhotos = new List<string>(),
                    ProductPhotos = new List<string>()
                };
                mPurchaseModel = PurchaseViewModel.CreateNew(warrantyProcess, purchaseModel, manufacturerWarranty,
                    extendedWarranty);

                // New records start at the first step, while loaded records open directly on the
                // summary.
                mCurrentStep = PurchaseStep.CommonInfo;

                InitToolbar();
                OpenFragment();
            }
            else
            {
                ShowProgressDialog();
                PurchaseViewModel.GetFromDbAsync(purchaseId).ContinueWith(
                    (t) =>
                    {
                        // Exception is checked first because reading Result on a faulted task
                        // throws. A failure or a missing record closes the activity with a
                        // Canceled result.
                        if (t.Exception != null || t.Result == null)
                        {
                            Android.Util.Log.Error("Ait", string.Format("Error get purchase with id {0}", purchaseId));
                            FinishWithNoResult();
                            return;
                        }

                        mPurchaseModel = t.Result;
                        // The continuation is not tied to the UI thread, so the dialog, toolbar
                        // and fragment work is marshalled back to it.
                        RunOnUiThread(() =>
                        {
                            HideProgressDialog();

                            mCurrentStep = PurchaseStep.Summary;
                            InitToolbar();
                            OpenFragment();
                        });
                    });

            }
        }

        public void FinishWithNoResult()
        {
            SetResult(Result.Canceled);
            Finish();
        }

        public void NextStep()
        {
            // From the summary, next means submit. Otherwise the step advances by one enum value,
            // so the wizard order is the numeric order of PurchaseStep between CommonInfo and
            // Summary.
            if (mCurrentStep == PurchaseStep.Summary)
            {
                SubmitPurchase();
            }
            else
            {
                mCurrentStep = mCurrentStep + 1;
                OpenFragment();
            }
        }

        public void PreviousStep()
        {
            // Going back from the first step asks whether to abandon the purchase instead of
            // moving below CommonInfo.
            if (mCurrentStep == PurchaseStep.CommonInfo)
            {
                ShowExitDialog();
            }
            else
            {
                mCurrentStep = mCurrentStep - 1;
                OpenFragment();
            }
        }

        private void OpenFragment()
        {
            // The keyboard is hidden so it does not stay over the next step's fragment.
            HideSoftKeyboard();
            var transaction = SupportFragmentManager.BeginTransaction();
            var fragment = FragmentForStep(mCurrentStep);
            // Replace swaps out the previous step's fragment rather than stacking it. No
            // back-stack entry is added, so back presses reach OnBackPressed.
            transaction.Replace(Resource.Id.content, fragment);
            transaction.Commit();
        }

        /// <summary>
        /// Every step's fragment receives the same model instance, so edits made in one step are
        /// visible in later ones.
        /// </summary>
        private BaseFragment FragmentForStep(PurchaseStep step)
        {
            switch (step)
            {
                case PurchaseStep.CommonInfo:
                    return PurchaseCommonInfoFragment.Instanse(mPurchaseModel);
                case PurchaseStep.ReceiptPhoto:
                    return PurchasePhotosFragment.Instanse(mPurchaseModel, PurchasePhotoType.Receipt);
                case PurchaseStep.ProductPhoto:
                    return PurchasePhotosFragment.Instanse(mPurchaseModel, PurchasePhotoType.Product);
                case PurchaseStep.Summary:
                    return PurchaseSummaryFragment.Instanse(mPurchaseModel);
                default:
                    return null;
            }
        }

        private void ShowExitDialog()
        {
            var builder = DialogBuilder;
            builder.SetTitle(Resource.String.purchase_reset_confirmation_title);
            builder.SetMessage(Resource.String.purchase_reset_confirmation_cancel_purchase_msg);
            // Confirming closes the activity without setting a result; declining just dismisses
            // the dialog.
            builder.SetPositiveButton(Resource.String.purchase_cancel_button_text,
                (sender, e) => Finish());
            builder.SetNegativeButton(Resource.String.purchase_reject_button_text, (sender, e) => { });
            builder.Show();
        }

        private void SubmitPurchase()
        {
            ShowProgressDialog();
            // Records in edit mode are updated on the server and others are created; both paths
            // report failure through SavePurchaseError.
            if (mPurchaseModel.RecordMode == RecordModeType.Edit)
            {
                //update
                mPurchaseModel.Purchase.UpdatePurchase(
                    UpdatePurchaseSuccess,
                    SavePurchaseError);
            }
            else
            {
                mPurchaseModel.Purchase.Purchase(
                    PurchaseSuccess,
                    SavePurchaseError);
            }
        }

        private void PurchaseSuccess(BasePurchaseModel response)
        {
            // Only extended warranty submissions are logged as a user action.
            if (mPurchaseModel.WarrantyProcessType == WarrantyProcess.ExtendedWarranty)
            {
                UserAction.Log(new UserAction()
                {
                    ActionType = UserActionType.SubmitPurchase,
                    Brand = mPurchaseModel.Purchase.Brand,
                    Barcode = mPurchaseModel.Purchase.Barcode,
                    ScanId = AitApplication.LastAuthentication.ScanId
                });
            }

            RunOnUiThread(() =>
            {
                HideProgressDialog();

                // The server-assigned id and status name are copied into the local model before it
                // is added to the user's purchase list.
                mPurchaseModel.Purchase.Id = response.Id;
                mPurchaseModel.Purchase.PurchaseStatusName = response.PurchaseStatusName;
                UserPurchase.Add(mPurchaseModel.Purchase);
                ShowSuccessDialog();
            });
        }

        private void UpdatePurchaseSuccess(BasePurchaseModel response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // An update copies only the returned status code and then persists the model.
                mPurchaseModel.Purchase.PurchaseStatusCode = response.PurchaseStatusCode;
                mPurchaseModel.Save();
                ShowSuccessDialog();
            });
        }

        private void SavePurchaseError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                // The server's error is shown as a localized message under the same title the exit
                // dialog uses.
                Alert(Resource.String.purchase_reset_confirmation_title,
                    response.GetLocalizableErrorMessage());
            });
        }

        private void ShowSuccessDialog()
        {
            var message = mPurchaseModel.WarrantyProcessType == WarrantyProcess.Purchase
                ? Resource.String.purchase_purchase_manufacturer_success_message
                : Resource.String.purchase_purchase_extended_success_message;
            Alert(Resource.String.purchase_success_title, message,
                (sender, e) =>
                {
                    // Ok is set only after the user dismisses the success alert.
                    SetResult(Result.Ok);
                    Finish();
                });
        }
    }
}
