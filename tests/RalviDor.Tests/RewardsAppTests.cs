/*
 * Checks the rewards tab for guests and signed-in users: the point totals, the tab badge, and
 * redeeming rewards by e-mail or SMS. Points are checked on screen and in the user's wallet in
 * TestHost.Store, which is keyed by "u" plus the user's id. Every test starts the app again, and
 * most sign up a fresh account so they begin from the same balance.
 */
using Android.Support.Design.Widget;
using Android.Text;
using AndroidHost;
using RalviDor.Droid2015;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class RewardsAppTests
    {
        /// <summary>
        /// Find returns null for an unknown phone, and the next access then throws.
        /// </summary>
        static int Accepted(string phone)
        {
            lock (TestHost.Store)
                return TestHost.Store.Wallet("u" + TestHost.Store.Users.Find(u => u.Phone == phone).Id).Accepted;
        }

        [Fact]
        public void GuestSeesTheGuestView()
        {
            Start();
            Tap("tab_rewards");
            Assert.Equal("Log in to collect reward points.", Text("guestMessageText"));
            Assert.False(Shown("rewardsTextTotalPoints"));
            Assert.False(Shown("redeem_reward_list"));
        }

        [Fact]
        public void SignedInUserSeesPointsAndTheRedeemList()
        {
            Start();
            SignUpAndLogIn();
            Tap("tab_rewards");
            // A fresh account shows 50 points with nothing pending. Coffee costs 30 and the cinema
            // ticket costs 200.
            Assert.Equal("50 POINTS", Text("rewardsTextTotalPoints"));
            Assert.Equal("0 points pending", Text("rewardsTextPendingPoints"));
            Assert.Equal("Rewards 50", Text("tab_rewards"));
            Assert.Equal("Coffee voucher", Text("item_title"));
            Assert.Equal("30 points", Text("item_desc"));
            Assert.Equal("Cinema ticket", Text("item_title#1"));
            Assert.Equal("200 points", Text("item_desc#1"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void PointsOfAnActionReachTheTabThenTheService()
        {
            Start();
            var phone = SignUpAndLogIn();
            OpenProduct(0, "NP-1001");
            // The genuine product in a new shop earns 20 points: pending until the log is sent.
            Assert.Equal("70", Text("tab_rewards"));
            Back();
            // The 20 points are pending on the phone at first.
            Assert.Equal("Rewards 70", Text("tab_rewards"));
            Assert.Equal(20, App.Settings.PointsPending);
            Tap("tab_rewards");
            // Opening the rewards tab sends them, so the service wallet holds 70 and the screen
            // shows nothing pending.
            Assert.Equal(70, Accepted(phone));
            Assert.Equal("70 POINTS", Text("rewardsTextTotalPoints"));
            Assert.Equal("0 points pending", Text("rewardsTextPendingPoints"));
            Assert.Equal("Rewards 70", Text("tab_rewards"));
        }

        [Fact]
        public void RedeemByEmail()
        {
            Start();
            var phone = SignUpAndLogIn();
            Tap("tab_rewards");
            Tap("item_title");
            Assert.Equal("RedeemRewardActivity", Screen);
            Assert.Equal("How would you like to receive Coffee voucher?", Text("txt_title"));
            // The system rebuilds the page, as after a rotation.
            Device.Ui(() => ((RedeemRewardActivity)Device.Current).SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragment_content, new RedeemMethodFragment()).Commit());
            Device.Wait();
            Assert.Equal("How would you like to receive Coffee voucher?", Text("txt_title"));
            // List item 1 is the e-mail method, and its input field takes an e-mail address.
            Device.Item("list", 1);
            Tap("btn_Continue");
            Assert.Equal(InputTypes.ClassText | InputTypes.TextVariationEmailAddress, Device.Find<TextInputLayout>("redeem_target").EditText.InputType);
            Type("redeem_target", "not-an-email");
            Tap("redeem_done");
            Assert.Contains("Please enter a valid e-mail address.", Dialog);
            Press();
            // A refused address leaves the balance unchanged.
            Assert.Equal(50, Accepted(phone));
            Type("redeem_target", "me@mail.test");
            Tap("redeem_done");
            Assert.Contains("Coffee voucher will be sent to your e-mail.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            // 50 minus 30 for the coffee leaves 20.
            Assert.Equal(20, Accepted(phone));
            Assert.Equal("20 POINTS", Text("rewardsTextTotalPoints"));
            Assert.Equal("Rewards 20", Text("tab_rewards"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void RedeemRefusalsAndTheSavedPhone()
        {
            Start();
            var phone = SignUpAndLogIn();
            Tap("tab_rewards");
            Tap("item_title#1");
            // The 200-point reward is refused with only 50 points.
            Assert.Contains("You do not have enough points for this reward.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);

            Tap("item_title");
            Tap("btn_Continue");
            // Continue with no method chosen is refused.
            Assert.Contains("Please choose a method", Dialog);
            Press();
            // Item 0 offers SMS to the saved phone number and fills it in as the target.
            Assert.Equal("SMS (" + phone + ")", Text("item_title"));
            Device.Item("list", 0);
            Tap("btn_Continue");
            Assert.Equal(phone, Text("redeem_target"));
            Tap("redeem_done");
            Assert.Contains("Coffee voucher will be sent to your phone.", Dialog);
            Press();
            Assert.Equal(20, Accepted(phone));

            // The list follows the points left.
            Tap("item_title");
            // With 20 points left, the 30-point coffee is now refused too.
            Assert.Contains("You do not have enough points for this reward.", Dialog);
        }
    }
}
