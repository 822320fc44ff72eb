/*
 * Hosts the app's tabbed main screen: a ViewPager with a tab bar for purchases, live chat, home,
 * rewards and settings, and it routes incoming intents to a page. The pager and fragment manager
 * sit in static fields so that the static UpdateCurrentPagePointer can find the live-chat
 * fragment. For logged-in users it registers a points receiver and refreshes reward points in the
 * background, and it posts logged user actions when the rewards page opens. At start it sets up
 * push messaging through GCM when Google services are installed, and through Baidu push otherwise.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using AuthenticateDb;
using RalviDor.Core;
using Fragment = Android.Support.V4.App.Fragment;
using Task = System.Threading.Tasks.Task;
using Gcm.Client;
using Baidu.Android.PushService;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// SingleTask keeps one instance, so later launches arrive through OnNewIntent. Orientation and
    /// screen-size changes do not recreate the activity.
    /// </summary>
    [Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra holding a PageType index; HandleIntent removes it after use.
        /// </summary>
        public const string OpenCertainScreen = "open_certain_screen";

        /// <summary>
        /// Static, so it outlives this instance. UpdateCurrentPagePointer reads it together with
        /// mFragmentManager.
        /// </summary>
        public static ViewPager mViewPager;
            
            
        private RewardsTab mRewardsTab;


        private RewardsBroadcastReceiver mPointsReceiver;

       
        public static Android.Support.V4.App.FragmentManager mFragmentManager;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.main_activity);
            InitToolbar();
            ChatService.isPushNotification = false;



            mViewPager = FindViewById<ViewPager>(Resource.Id.main_viewpager);
            mViewPager.Adapter = new TabBarAdapter(this.SupportFragmentManager);
            mFragmentManager = this.SupportFragmentManager;

            TabBar tabBar = FindViewById<TabBar>(Resource.Id.main_tabbar);
            tabBar.AddTab(PageType.Purchases, Resource.Drawable.history, Resource.String.purchases);
            tabBar.AddTab(PageType.LiveChat, Resource.Drawable.livechat, Resource.String.livechat);
            tabBar.AddTab(PageType.Ralvidor, Resource.Drawable.ait_home, Resource.String.ralvidor);
            // A logged-out user sees zero on the rewards tab instead of the stored points.
            int points = AitApplication.IsLogged ? Settings.PointsTotal : 0;
            // The rewards tab handle is kept so that point updates and OnDestroy can reach it.
            mRewardsTab = tabBar.AddTab(PageType.Rewards, Resource.Drawable.tab_rewards, Resource.String.rewards, points);
            tabBar.AddTab(PageType.Settings, Resource.Drawable.settings, Resource.String.settings);
            tabBar.LinkToViewPager(mViewPager);
            mViewPager.PageSelected += OnPageSelected;

            // HandleIntent needs mViewPager, so it runs only after the pager and tabs are built.
            HandleIntent(Intent);

            InitPushService();

            if (AitApplication.IsLogged)
            {
                RegisterBroadcastReceiver();
                // Fire-and-forget: the refresh runs on a pool thread, and only the points
                // broadcast returns to the UI thread.
                Task.Factory.StartNew(async () => await GetActualPointsIfNeeded());
            }
        }

        protected override void OnDestroy()
        {
            // Unregistering is guarded by a null check, so a session that never registered the
            // receiver is handled too.
            UnregisterBroadcastReceiver();
            mRewardsTab.StopAllUpdates();
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            HandleIntent(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.we_work_with)
            {
                StartActivity(typeof(WeWorkWithActivity));
                return true;
            }

            if (item.ItemId == Resource.Id.history)
            {
                StartActivity(typeof(HistoryActivity));
                return true;
            }

            if (item.ItemId == Resource.Id.actionSettings)
            {
                mViewPager.SetCurrentItem((int)PageType.Settings, false);
                return true;
            }

            // Unhandled items return false so that other handlers still see them.
            return false;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // A successful redeem refreshes the points and skips the base handler; every other
            // result goes to BaseActivity.
            if (requestCode == (int)ActivityRequestCode.RedeemRewards && resultCode == Result.Ok)
            {
                Task.Factory.StartNew(async () => await GetActualPointsIfNeeded());
                return;
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }


        protected void RegisterBroadcastReceiver()
        {
            mPointsReceiver = new RewardsBroadcastReceiver();
            mPointsReceiver.PointsUpdated += OnUpdatePoints;
            RegisterReceiver(mPointsReceiver, RewardsBroadcastReceiver.ActionFilter);
        }



        protected void UnregisterBroadcastReceiver()
        {
            // The reference is set to null so that a second call does nothing.
            if (mPointsReceiver != null)
            {
                UnregisterReceiver(mPointsReceiver);
                mPointsReceiver = null;
            }
        }

        private void HandleIntent(Intent intent)
        {
            // -1 marks that no page was requested, and without the extra the home page opens.
            int screenIndex = intent.GetIntExtra(OpenCertainScreen, -1);
            if (screenIndex != -1)
            {
                // The extra is removed so that the same intent, if handled again, does not reopen
                // this page.
                intent.RemoveExtra(OpenCertainScreen);
                if (screenIndex == (int)PageType.LiveChat)
                {
                    // Records the channel of a live-chat page that is already open, before that
                    // channel is compared below.
                    UpdateCurrentPagePointer();
                    // A notification without a ChannelId falls back to channel 1.
                    int channelID = intent.GetIntExtra("ChannelId", 1);
                    if (mViewPager.Adapter is TabBarAdapter adapter)
                    {
                        adapter.LiveChatChannelId = channelID;
                        adapter.ScanId = AitApplication.LastAuthentication?.ScanId;
                    }


                    if (NotificationHelper.mCurrentChannel != channelID)
                    {
                        // ViewPager ignores a move to the page already shown. Going through
                        // Settings first makes LiveChat get selected anew, so PageSelected fires
                        // again.
                        mViewPager.SetCurrentItem((int) PageType.Settings, false);
                       
                        mViewPager.SetCurrentItem((int) PageType.LiveChat, false);
                    }
                }
                else
                    mViewPager.SetCurrentItem(screenIndex, false);
            }
            else
                mViewPager.SetCurrentItem((int) PageType.Ralvidor, false);
        }

        private void OnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            UpdateToolbar(e.Position);
            HideSoftKeyboard();
            switch ((PageType)e.Position)
            {
                case PageType.Rewards:
                    // Posts the logged user actions and takes the point totals that come back.
                    Task.Factory.StartNew(async () => await SendLogIfNeeded());
                    break;
                case PageType.Settings:
                    UserAction.Log(UserActionType.ViewSettings);
                    break;
			}
        }

        private void InitPushService()
        {
            // Google push needs both the Play Store and Google services packages; otherwise Baidu
            // push is started.
            if (GoogleServicesAvailable)
            {
                try
                {

                    GcmClient.CheckDevice(this);
                    GcmClient.CheckManifest(this);
                    // If the device or manifest check throws, the exception is only logged and
                    // registration is skipped.
                    RegisterPush();
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Warn("GCM", "GCM initializing exception: " + ex.Message);
                }


            }
            else
            {
                PushSettings.EnableDebugMode(this.BaseContext, true);
                PushManager.StartWork(BaseContext, PushConstants.LoginTypeApiKey, "YOUR_BAIDU_API_KEY");
            }
        }

        private void RegisterPush()
        {
            // Once the server subscription succeeds, this flag stops any further registration on
            // later starts.
            if (!Settings.RegisteredGooglePush)
            {
                string regId = GcmClient.GetRegistrationId(this);
                if (string.IsNullOrEmpty(regId))
                {
                    // With no stored id the method only asks GCM to register and returns. The
                    // server subscription is left to a later call that finds an id.
                    GcmClient.Register(this, GcmBroadcastReceiver.SENDER_IDS);
                    return;
                }

                NotificationModel model = new NotificationModel(PushAction.Subscribe, regId);
                // There is no error callback. A failed subscription leaves RegisteredGooglePush
                // false, so the next start tries again.
                model.Register(RegisterPushSuccess, null);
            }
        }

        private void RegisterPushSuccess(BaseResponse response)
        {
            Settings.RegisteredGooglePush = true;
        }

        private bool GoogleServicesAvailable
        {
            get
            {
                PackageManager pm = this.PackageManager;
                try
                {
                    // Only whether both lookups succeed matters. GetPackageInfo throws for a
                    // package that is not installed, which yields false.
                    var marketInfo = pm.GetPackageInfo("com.android.vending", PackageInfoFlags.Activities);
                    var gsfInfo = pm.GetPackageInfo("com.google.android.gms", PackageInfoFlags.Activities);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void UpdateToolbar(int page)
        {
            SupportActionBar.SetTitle(TabBarAdapter.TitleForPage(page));
            bool isRewardsPage = page == (int)PageType.Rewards;
            // The toolbar is hidden only on the rewards page, and only for a logged-in user.
            FindViewById<Toolbar>(Resource.Id.main_toolbar).Visibility =
                isRewardsPage && AitApplication.IsLogged ? ViewStates.Gone : ViewStates.Visible;
        }

        private void OnUpdatePoints(object sender, RewardsBroadcastReceiver.ChangePointsArgs args)
        {
            RunOnUiThread(() =>
            {
                // Shows the total from Settings; the values carried in args are not used.
                mRewardsTab.SetPoints(Settings.PointsTotal);
            });
        }

        private async Task SendLogIfNeeded()
        {
            if (AitApplication.IsLogged)
            {
                RewardPointsModel response = await UserAction.PostAsync();
                // The reply to the posted log is handled like a points fetch, and a null reply
                // triggers one GetActualPointsIfNeeded.
                await OnReceivePoints(response);
            }
        }

        private async Task GetActualPointsIfNeeded()
        {
            if (AitApplication.IsLogged)
            {
                RewardPointsModel response = await RewardPointsModel.GetPointsAsync();
                // No answer ends the update here; OnReceivePoints asks again only after a post.
                if (response != null)
                    await OnReceivePoints(response);
            }
        }

        private async Task OnReceivePoints(RewardPointsModel response)
        {
            if (response == null)
            {
                await GetActualPointsIfNeeded();
                return;
            }
            if (response.PointsCount != null)
            {
                // The broadcast is sent on the UI thread with the accepted and pending counts.
                RunOnUiThread(() =>
                {
                    RewardsBroadcastSender.PointsChanged(this, response.PointsCount.Accepted, response.PointsCount.Pending);
                });
            }
        }

        public static void UpdateCurrentPagePointer()
        {
            // Does nothing unless the live-chat page is current, and only a positive ChannelId is
            // recorded.
            if (mViewPager != null && mViewPager.CurrentItem == (int)PageType.LiveChat && mFragmentManager != null)
            {
                foreach (Fragment fragment in mFragmentManager.Fragments)
                {
                    if (fragment is LiveChatFragment)
                    {
                        LiveChatFragment livechatFragment = fragment as LiveChatFragment;
                        if (livechatFragment.Model.ChannelId > 0)
                        {
                            NotificationHelper.mCurrentChannel = livechatFragment.Model.ChannelId;
                        }
                    }
                }
            }
        }

    }
}
