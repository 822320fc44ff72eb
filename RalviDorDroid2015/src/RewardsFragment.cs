/*
 * Runs the rewards tab: logged-in users see point totals and a list of redeemable rewards, guests
 * a layout with a message. Points come from Settings on resume, then from broadcasts while the
 * fragment is resumed. The receiver is registered in OnResume and unregistered in OnPause. Reward
 * types are fetched on every resume, and their callbacks are dropped once the fragment is
 * destroyed.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using RalviDor.Core;
using Color = Android.Graphics.Color;

namespace RalviDor.Droid2015
{
    public class RewardsFragment : BaseFragment
    {
        #region Members
        TextView mPoints;
        TextView mPendingPoints;
        RewardsBroadcastReceiver mPointsReceiver;
        ListView mRedeemRewardList;
        #endregion

        #region Instance
        public static RewardsFragment Instance()
        {
            return new RewardsFragment();
        }
        #endregion Instance

        #region Fragment
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {

                // The views InitView looks up exist only in the logged-in layout, which is why
                // view setup and point updates are gated on IsLogged.
                var viewResourceId = AitActivity.AitApplication.IsLogged ? Resource.Layout.rewards : Resource.Layout.rewards_guest;
                View rootView = inflater.Inflate(viewResourceId, container, false);

                if (!AitActivity.AitApplication.IsLogged)
                {
                    rootView.FindViewById<TextView>(Resource.Id.guestMessageText).SetText(Resource.String.rewards_message);
                }

                return rootView;
            }

            public override void OnActivityCreated(Bundle savedInstanceState)
            {
                base.OnActivityCreated(savedInstanceState);

                if (AitActivity.AitApplication.IsLogged)
                    InitView();
            }

            public override void OnResume()
            {
                base.OnResume();

                if (AitActivity.AitApplication.IsLogged)
                {
                    // Set-up reward points broadcast
                    mPointsReceiver = new RewardsBroadcastReceiver();
                    mPointsReceiver.PointsUpdated += OnUpdatePoints;
                    // A new receiver is made on each resume; OnPause unregisters it and sets it to
                    // null so each registration has one matching unregister.
                    Activity.RegisterReceiver(mPointsReceiver,RewardsBroadcastReceiver.ActionFilter);

                    // Update user points
                    UpdatePoints(Settings.PointsTotal, Settings.PointsPending);
                    GetRedeemRewardTypes();
                }
            }

            public override void OnPause()
            {
                base.OnPause();

                if (mPointsReceiver != null)
                {
                    Activity.UnregisterReceiver(mPointsReceiver);
                    mPointsReceiver = null;
                }
            }
        #endregion Fragment

        #region Init View
        void InitView()
            {
                var metrics = Resources.DisplayMetrics;

                FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.rewards_toolbar).SetTitle(Resource.String.rewards);
                mPoints = FindViewById<TextView>(Resource.Id.rewardsTextTotalPoints);
                mPendingPoints = FindViewById<TextView>(Resource.Id.rewardsTextPendingPoints);
                mRedeemRewardList = FindViewById<ListView>(Resource.Id.redeem_reward_list);
            }

            /// <summary>
            /// Example: for total 120 the text is "120 " followed by the upper-cased points label,
            /// and only the first 3 characters, "120", are coloured white. Returns early once the
            /// fragment is destroyed.
            /// </summary>
            public void UpdatePoints(int total, int pending)
            {
                if (Destroyed == true)
                {
                    return;
                }

				string pointsText = total.ToString();
				SpannableString spannableString = new SpannableString(
                    $"{pointsText} { Resources.GetString(Resource.String.rewards_points).ToUpper(CultureInfo.CurrentCulture)}");
                spannableString.SetSpan(new ForegroundColorSpan(Color.White), 0, pointsText.Length, SpanTypes.ExclusiveExclusive);
                mPoints.TextFormatted = spannableString;

                mPendingPoints.Text = string.Format(Resources.GetString(Resource.String.rewards_pending_points), pending);
            }
        #endregion Init View

        #region Manage Points

        /// <summary>
        /// The total is read from Settings; the pending count comes from the broadcast arguments.
        /// </summary>
        void OnUpdatePoints(object sender, RewardsBroadcastReceiver.ChangePointsArgs args)
        {
            // Update points view
            RunOnUiThread(() => UpdatePoints(Settings.PointsTotal, args.PendingPoints));
        }
        #endregion

        #region API Calls
        private void GetRedeemRewardTypes()
        {
            var redeemRewardModel = new RedeemRewardModel()
            {
                PhoneOs = "Android " + Android.OS.Build.VERSION.Release
            };
            redeemRewardModel.GetRedeemRewardTypes(GetRedeemRewardTypesSuccess, GetRedeemRewardTypesError);
        }
        #endregion

        #region API Calls Responses
        private void GetRedeemRewardTypesSuccess(RedeemRewardResponse response)
        {
            if (Destroyed == true)
            {
                return;
            }

            // The spinner is hidden on success and on error alike.
            HideProgress();
			// The list is filled only when HasRedeemRewards is true; otherwise it stays empty.
			if (response.HasRedeemRewards == true)
			{
				RunOnUiThread(() =>
				{
					var redeemAdapter = new RedeemRewardAdapter() { AcceptedPoints = response.AcceptedPoints };
					redeemAdapter.RedeemRewardSelected += RedeemRewardTypeSelected;
					mRedeemRewardList.Adapter = redeemAdapter;
					redeemAdapter.UpdateListItems(response.RedeemRewardTypes);
				});
			}
        }

        private void GetRedeemRewardTypesError(BaseResponse response)
        {
            if (Destroyed == true)
            {
                return;
            }

            HideProgress();
        }

        private void HideProgress()
        {
			// The view is looked up on the calling thread; only the visibility change is posted to
			// the UI thread.
			var progress = FindViewById(Resource.Id.progress1);
            RunOnUiThread(() =>
			{
				progress.Visibility = ViewStates.Gone;
			});
        }
        #endregion

        #region Launch redeem activity
        private void RedeemRewardTypeSelected(object sender, RedeemRewardModel redeemReward)
        {
			// A null selection shows a "no rewards" alert instead of opening the redeem screen.
			if(redeemReward == null)
			{
				AitActivity.Alert(Resource.String.rewards_redeem_title, Resource.String.rewards_redeem_not_rewards);
				return;
			}
			var intent = new Intent(Activity, typeof(RedeemRewardActivity));
			intent.PutExtra("redeem_id", redeemReward.Id);
			intent.PutExtra("redeem_name", redeemReward.Name);
			// Started through the host Activity, so the RedeemRewards result goes to the activity,
			// not to this fragment.
			Activity.StartActivityForResult(intent, (int)ActivityRequestCode.RedeemRewards);
        }
        #endregion
    }
}
