/*
 * Runs two steps in one fragment container: the BoughtHow list picks online or physical shops, a
 * request fetches that kind of shop for the last authenticated scan, and the BoughtWhere list
 * shows them. Picking a shop sends a confirmation whose returned status becomes the result.
 * mScreen records the list showing and steers both item selection and back navigation.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Asks how and then where the scanned product was bought, confirms the shop with the service
    /// and returns the outcome as the AuthenticationResult extra "result".
    /// </summary>
    [Activity]
    public class AuthenticationLocationActivity : BaseActivity, IOnItemSelected
    {
        /// <summary>
        /// The chosen shop's address (or name), read by the home tab when the result is Ok.
        /// </summary>
        public static string mSelectedLocation;

        private AuthenticationLocationScreen mScreen;

        private string ScanId
        {
            // Read anew on each use, so both requests carry the scan of the application's last
            // authentication.
            get { return AitApplication.LastAuthentication.ScanId.ToString(); }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_authentication_location);
            InitToolbar();
            mSelectedLocation = null;
            ShowScreen(AuthenticationLocationScreen.BoughtHow, BoughtHowFragment.Instance());
        }

        public override void InitToolbar()
        {
            base.InitToolbar();
            SupportActionBar.SetTitle(Resource.String.authenticate);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override void OnBackPressed()
        {
            // Back from the shop list returns to the first question; on the first question the
            // activity closes without setting a result.
            if (mScreen == AuthenticationLocationScreen.BoughtWhere)
            {
                ShowScreen(AuthenticationLocationScreen.BoughtHow, BoughtHowFragment.Instance());
                return;
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// How: position 1 is "online", any other choice a shop. Where: the shop, or the extra
        /// "other" row. Nothing happens while no row is checked.
        /// </summary>
        public void OnItemSelected(int position, int id)
        {
            // A negative position means no row is checked.
            if (position < 0)
            {
                return;
            }
            if (mScreen == AuthenticationLocationScreen.BoughtHow)
            {
                // Position 1 asks for online shops; e.g. position 0 or 2 asks for physical ones.
                GetFirstPage(position == 1);
            }
            else if (id == BoughtWhereFragment.OtherShopId)
            {
                FinishWithResult(AuthenticationResult.UnknownAuthenticity);
            }
            else
            {
                Confirm(id);
            }
        }

        private void ShowScreen(AuthenticationLocationScreen screen, BaseFragment fragment)
        {
            // Set before the swap, so a selection from the new list is read as coming from it.
            mScreen = screen;
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, fragment).Commit();
        }

        private void GetFirstPage(bool onlineShops)
        {
            ShowProgressDialog();
            // Page 0 is the first page. A null Locations list becomes an empty one, so the
            // fragment always gets a list.
            AuthenticateLocationModel.GetLocations(ScanId, onlineShops, 0, response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                var contract = new BoughtFragmentContract()
                {
                    OnlineShops = onlineShops,
                    FirstPageItems = response.Locations ?? new List<AuthenticateLocationModel>()
                };
                ShowScreen(AuthenticationLocationScreen.BoughtWhere, BoughtWhereFragment.Instance(contract));
            }), ShowError);
        }

        /// <summary>
        /// The service answers with the scan's new status for the shop.
        /// </summary>
        private void Confirm(int locationId)
        {
            ShowProgressDialog();
            new AuthenticateConfirmModel() { ScanId = ScanId, LocationId = locationId.ToString() }.Confirm(response => RunOnUiThread(() =>
            {
                HideProgressDialog();
                // NewStatus is wrapped in a BaseResponse to reuse its status mapping; null becomes
                // empty, and any status other than the two failures, empty included, gives Ok.
                var status = new BaseResponse() { Status = response.NewStatus ?? string.Empty }.AitStatus;
                FinishWithResult(status == AitResponseStatus.UnknownAuthenticity ? AuthenticationResult.UnknownAuthenticity
                    : status == AitResponseStatus.AuthenticationFailed ? AuthenticationResult.AuthenticationFailed
                    : AuthenticationResult.Ok);
            }), ShowError);
        }

        private void ShowError(BaseResponse response)
        {
            RunOnUiThread(() =>
            {
                HideProgressDialog();
                Alert(Resource.String.error_title, response.GetLocalizableErrorMessage());
            });
        }

        private void FinishWithResult(AuthenticationResult result)
        {
            var data = new Intent();
            data.PutExtra("result", (int)result);
            // The activity result is always Ok; the outcome lies only in the "result" extra,
            // stored as the enum's int.
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
