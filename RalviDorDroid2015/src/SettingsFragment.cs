/*
 * Runs the settings tab: about and how-it-works buttons, push settings for logged-in users, and a
 * guest or registered child fragment. The static AmbassadorLabel is set in OnCreateView and hidden
 * in InitView, so code outside the class can reach the label of the latest view. Point badges on
 * the two buttons are refreshed on each resume for logged-in users.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class SettingsFragment : BaseFragment
    {
        #region Members
        View mAboutUsBtn;
        View mHowItWorksBtn;
        #endregion

		#region Properties
		/// <summary>
		/// Static, so each OnCreateView overwrites it with the label of the newest view.
		/// </summary>
		public static AitTextView AmbassadorLabel {get;set;}
		#endregion

        #region Instance
        public static SettingsFragment Instance()
        {
            return new SettingsFragment();
        }
        #endregion Instance

        #region Fragment

            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
            }

            public override void OnResume()
            {
                base.OnResume();

                // The buttons UpdateBadges uses are assigned in InitView during OnActivityCreated,
                // which runs before OnResume.
                if (Activity != null && AitActivity.AitApplication.IsLogged)
                    UpdateBadges();
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                View rootView = inflater.Inflate(Resource.Layout.settings, container, false);
				AmbassadorLabel = rootView.FindViewById<AitTextView>(Resource.Id.ambassadorLabel);
                return rootView;
            }

            public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
            {
                base.OnCreateOptionsMenu(menu, inflater);
                inflater.Inflate(Resource.Menu.menu_main_settings, menu);

                if (!AitActivity.AitApplication.IsLogged)
                    menu.RemoveItem(Resource.Id.actionSettings);
            }

            public override void OnActivityCreated(Bundle savedInstanceState)
            {
                base.OnActivityCreated(savedInstanceState);

                InitView();

                HasOptionsMenu = true;
            }
        #endregion Fragment

        #region Init View
        void InitView()
            {
				AmbassadorLabel.Visibility = ViewStates.Gone;
                bool isLogged = AitActivity.AitApplication.IsLogged;

                var tvPushSettings = FindViewById(Resource.Id.pushSettings);

                if (isLogged == true)
                {
                    tvPushSettings.Click += (object sender, EventArgs e) => StartActivity(new Intent(Activity, typeof(NotificationSettingsActivity)));
                }
                else
                {
                    // Guests get neither the push-settings entry nor its description.
                    tvPushSettings.Visibility = ViewStates.Gone;
                    FindViewById(Resource.Id.pushSettingsDescription).Visibility = ViewStates.Gone;
                }

                mAboutUsBtn = FindViewById(Resource.Id.aboutUsBtn);
                mAboutUsBtn.Click += (object sender, EventArgs e) => StartActivity(new Intent(Activity, typeof(AboutUsActivity)));

                mHowItWorksBtn = FindViewById(Resource.Id.howItWorksBtn);
                mHowItWorksBtn.Click += (object sender, EventArgs e) => StartActivity(new Intent(Activity, typeof(HowItWorksActivity)));

                //  settings fragment
                var transaction = ChildFragmentManager.BeginTransaction();

                // The child is chosen by login state; Replace swaps out any child already in the
                // container.
                var settingsFragment = !isLogged ? (BaseFragment)SettingsGuestFragment.Instance() : SettingsRegisteredFragment.Instance();
                transaction.Replace(Resource.Id.settings_fragment_content, settingsFragment);

                transaction.Commit();
            }
        #endregion Init View

        private void UpdateBadges()
        {
            // Each badge is tied to the user action its button leads to.
            mAboutUsBtn.GetBadgeContainer().AssignPoints(UserActionType.ViewAboutUs);
            mHowItWorksBtn.GetBadgeContainer().AssignPoints(UserActionType.ViewHowTo);
        }
	}
}
