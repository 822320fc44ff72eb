using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using RalviDor.Core;

namespace RalviDor.Droid2015
{
    [Activity]
    public class RedeemRewardActivity : BaseActivity, INavigable
    {
        public const string RedeemRewardTypeId = "redeem_id";
        public const string RedeemRewardTypeName = "redeem_name";
        public const int RequestCode = 9;
        #region FIELDS - Serialized

        public RedeemRewardViewModel RedeemModel;

        #endregion

        /// <summary>
        /// Order matters: the toolbar must exist before its title is set, and the view model must
        /// exist before OpenFragment reads CurrentStep.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.redeem_reward);

            InitToolbar();
            InitViewModel();
            OpenFragment();
        }

        #region ACTIONBAR

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.redeem_reward_title);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.redeem_reward, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar Up arrow steps back one page, so it goes through OnBackPressed
                // instead of closing the whole flow.
                case Android.Resource.Id.Home:
                {
                    OnBackPressed();
                    return true;
                }

                case Resource.Id.menu_cancel:
                {
                    FinishWithNoResult();
                    return true;
                }

                default:
                {
                    return false;
                }
            }
        }

        #endregion

        #region NAVIGATION

        /// <summary>
        /// Back walks the steps in reverse; only on step 1 does it close the activity, with a
        /// Canceled result.
        /// </summary>
        public override void OnBackPressed()
        {
            this.PreviousStep();
        }

        #endregion

        #region METHODS

        void InitViewModel()
        {
            // A missing extra yields 0 for the id and null for the name; both are passed on
            // unchecked.
            int redeemTypeId = Intent.GetIntExtra(RedeemRewardTypeId, 0);
            string redeemTypeName = Intent.GetStringExtra(RedeemRewardTypeName);

            RedeemModel = RedeemRewardViewModel.Create(
                phoneNumber: Settings.PhoneNumber,
                redeemTypeId: redeemTypeId,
                redeemTypeName: redeemTypeName);
        }

        void OpenFragment()
        {
            // The keyboard is hidden on every step change so it does not stay up over the method
            // list.
            HideSoftKeyboard();

            Android.Support.V4.App.FragmentTransaction tr = SupportFragmentManager.BeginTransaction();

            // Only step 1 shows the method picker; any other step, including an unexpected one,
            // shows the target entry page.
            BaseFragment fragment = (RedeemModel.CurrentStep != 1)
                ? RedeemTargetFragment.Instanse(RedeemModel)
                : RedeemMethodFragment.Instanse(RedeemModel);

            tr.Replace(Resource.Id.fragment_content, fragment);
            tr.Commit();
        }

        #endregion

        #region INavigable

        public void NextStep()
        {
            // A reward with no delivery method, or any submit on step 2, goes straight to the
            // server; otherwise the flow advances one step.
            if (RedeemModel.ActivationType == RedeemActivationType.NoMethod ||
                RedeemModel.CurrentStep == 2)
            {
                RedeemReward();
                return;
            }

            RedeemModel.CurrentStep++;
            OpenFragment();
        }

        public void PreviousStep()
        {
            if (RedeemModel.CurrentStep == 1)
            {
                FinishWithNoResult();
                return;
            }

            RedeemModel.CurrentStep--;
            OpenFragment();
        }

        #endregion

        #region SERVICE

        public void RedeemReward()
        {
            // The progress dialog is hidden in both callbacks, so each callback must run for it to
            // go away.
            ShowProgressDialog();

            RedeemModel.Redeem.ActivateRedeem(
                successCallback: RedeemRewardSuccess,
                errorCallback: RedeemRewardError);
        }

        void RedeemRewardSuccess(BaseResponse response)
        {
            // The callbacks may arrive off the UI thread, so dialogs are shown through
            // RunOnUiThread.
            RunOnUiThread(() =>
            {
                HideProgressDialog();

                // The Ok result is set only once the success alert is dismissed, so the caller
                // sees it only after the user has read the message.
                Alert(Resource.String.info_title_success, RedeemModel.SuccessMessage(this), (s,e) => {
                    SetResult(Result.Ok);
                    Finish();
                });
            });
        }

        void RedeemRewardError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();

                // On failure the activity stays open on the current step so the user can correct
                // the entry and try again.
                Alert(Resource.String.redeem_reward_title, response.GetLocalizableErrorMessage());
            });
        }

        #endregion

        private void FinishWithNoResult()
        {
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
