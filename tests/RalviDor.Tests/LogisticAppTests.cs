/*
 * Checks the logistic side of the home tab and the screens it opens: which buttons each
 * participant type gets, looking up single packs and multipacks, assigning scanned items to a
 * location, and returning items. The scanner decodes nothing on the test host, so Decoded uses
 * reflection to push a code into the method that a decoded code would reach. Each check reads the
 * screen first and then the assignments kept in TestHost.Store. StartAsLogistic must run before
 * any screen helper, because it sets up the user and the signed-in app.
 */
using System.Linq;
using System.Reflection;
using AndroidHost;
using RalviDor.Core;
using RalviDor.Droid2015;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class LogisticAppTests
    {
        /// <summary>
        /// Item codes shared by the tests. In the assign test Sparkling2 is refused as another
        /// owner's item, and in the return test it is the item that gets returned.
        /// </summary>
        const string Water1 = "010400000000001121A001", Water3 = "010400000000001121A003", Water4 = "010400000000001121A004", Sparkling2 = "010400000000002821B002";

        /// <summary>
        /// Starts the app signed in as a logistic user on the home tab: the seed's distributor, or a
        /// fresh user of the given participant types.
        /// </summary>
        static void StartAsLogistic(params string[] types)
        {
            // The credentials of the seeded logistic user. They are used when no participant types
            // are given.
            string phone = "+4915100000002", password = "logistic1";
            if (types.Length > 0)
            {
                // A fresh account is made through the service. It is then given the logistic role,
                // the requested types and participant 7 directly in the store, before the app logs
                // in with it.
                var session = new Session();
                session.SignUp().Wait();
                lock (TestHost.Store)
                {
                    var user = TestHost.Store.Users.Single(u => u.Phone == session.Phone);
                    user.Roles.Add("logistic");
                    user.ParticipantTypes.AddRange(types);
                    user.ParticipantId = 7;
                }
                phone = session.Phone;
                password = session.Password;
            }
            Start();
            LogIn(phone, password);
            Tap("tab_ralvidor");
        }

        /// <summary>
        /// The scanner stays behind its licence check and decodes nothing: the code goes in where a
        /// decoded one enters the screen (the home tab's HandleScanAsyncResult, the assign screen's
        /// GetLogisticInfo).
        /// </summary>
        static void Decoded(string code)
        {
            Device.Ui(() =>
            {
                // On MainActivity the target is its only RalvidorFragment, and Single throws if
                // there are none or several. On any other screen the target is the current
                // activity.
                object screen = Device.Current is MainActivity main ? main.SupportFragmentManager.Fragments.OfType<RalvidorFragment>().Single() : Device.Current;
                var method = screen is RalvidorFragment ? "HandleScanAsyncResult" : "GetLogisticInfo";
                // Calls a non-public instance method by name with the code as its only argument.
                // Renaming either method breaks this only when the test runs.
                screen.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { code });
            });
            // Waits for the asynchronous work the call started, so the assertions see its result.
            Device.Wait();
        }

        /// <summary>
        /// Tapping verifyScanBtn opens the scanner state that the decoded code then completes.
        /// </summary>
        static void LookUp(string code)
        {
            Tap("verifyScanBtn");
            Decoded(code);
        }

        [Fact]
        public void LogisticButtonsFollowTheRole()
        {
            // Each tuple holds participant types, then whether lookupBtn and rmaBtn are expected.
            // verifyScanBtn is expected for every type.
            foreach (var (types, lookup, rma) in new[] { (new[] { "retailer" }, false, false), (new[] { "outsource" }, true, false),
                (new[] { "outsource", "distributor" }, true, true) })
            {
                StartAsLogistic(types);
                Assert.True(Shown("verifyScanBtn"), types[0]);
                Assert.Equal(lookup, Shown("lookupBtn"));
                Assert.Equal(rma, Shown("rmaBtn"));
            }
            // A plain consumer account gets the normal scan button and no logistic buttons at all.
            Start();
            LogIn("+4790000001", "secret1");
            Tap("tab_ralvidor");
            Assert.True(Shown("scanBtn"));
            Assert.False(Shown("btns_logistic"));
        }

        [Fact]
        public void LookUpASinglePackShowsItsChainOfCustody()
        {
            var session = new Session();
            session.LogIn("+4915100000002", "logistic1").Wait();
            // The pack is assigned to location 2 through the service before the app starts, so the
            // lookup has a custody entry to show.
            TestHost.Ok<AssignProductResponse>(new AssignProductModel { LocationId = 2, Barcodes = new System.Collections.Generic.List<Barcode> { new Barcode { Code = "010400000000001121A002" } } }.Assign).Wait();
            StartAsLogistic();
            LookUp("010400000000001121A002");
            Assert.Equal("ProductInfoActivity", Screen);
            Assert.Equal("Pure Spring Water 0.5 l", Text("Pure Spring Water 0.5 l"));
            Assert.Contains("Green Grocer", Text("tv_assignment_date"));
            Assert.Equal("Karl Johans gate 1, Oslo, 0154, Norway", Text("tv_assignment_location"));
            // Logistic mode shows no rating, warranty or chat buttons.
            Assert.False(Shown("ratingButton") || Shown("warranyButton"));

            Back();
            // An unknown code brings up a dialog and leaves the user on the home screen.
            LookUp("0104999999999999");
            Assert.Contains("not known", Dialog);
            Assert.Equal("MainActivity", Screen);
        }

        [Fact]
        public void LookUpAMultipackShowsItsLevels()
        {
            StartAsLogistic();
            LookUp("00340000000000000024");
            Assert.Equal("LogisticAssignActivity", Screen);
            Assert.Equal("2 scans", Text("title_count_label"));
            // Lookup mode shows no edit or submit controls.
            Assert.False(Shown("button_edit") || Shown("container_buttons"));
            // Each tap on the first row opens the next level down, and the count label follows the
            // level being shown.
            Row("list", 0);
            Assert.Equal("00340000000000000017", Text("tv_barcode#0"));
            Assert.Equal("00340000000000000031", Text("tv_barcode#1"));
            Row("list", 0);
            Assert.Equal("3 scans", Text("title_count_label"));
            Assert.Equal("Pure Spring Water 0.5 l", Text("tv_product_name#0"));
            Assert.Equal("2", Text("tv_quantity#0"));
            Assert.Equal("Sparkling Water 1 l", Text("tv_product_name#1"));
        }

        [Fact]
        public void ChooseALocationAddProductsRemoveOneAndAssign()
        {
            StartAsLogistic();
            Tap("lookupBtn");
            // The location list starts with two entries.
            Assert.Equal(2, Device.Find<Android.Widget.ListView>("locationsList").ChildCount);
            // A search with one letter missing still finds the location and hides the other one.
            Type("locationsSearch", "Centrl warehouse");
            Device.Wait();
            Assert.Equal("Central warehouse", Text("title#0"));
            Assert.False(Shown("title#1"));
            Type("locationsSearch", "");
            Device.Wait();
            Assert.True(Shown("title#1"));
            // The library's own test keeps a saved list for the first location; this one starts empty.
            Type("locationsSearch", "oslo");
            Device.Wait();
            Row("locationsList", 0);
            Assert.Equal("City store Oslo", Text("textview_header_location_name"));
            // Submitting with nothing scanned is refused with a toast.
            Tap("submit");
            Assert.Contains("Scan at least one product first.", Device.Toasts);

            Decoded(Water1);
            Decoded("00340000000000000031");
            Decoded(Sparkling2);
            Decoded(Water1);
            // Skip(1) drops the earlier empty-submit toast. The four scans give, in order: added,
            // added, another owner's, duplicate.
            Assert.Equal(new[] { "Product added.", "Product added.", "This product belongs to another owner.", "This product is already in the list." }, Device.Toasts.Skip(1));
            Assert.Equal("3 scans", Text("title_count_label"));
            // In edit mode, deleting row 0 removes the first scan (Water1), so the count goes from
            // 3 to 2. The store check below confirms Water1 was never assigned.
            Tap("button_edit");
            Tap("iv_delete#0");
            Tap("button_edit");
            Assert.Equal("2 scans", Text("title_count_label"));
            Assert.Equal("Multipack #502", Text("tv_product_name"));
            // A multipack first, then a group of two items of one product.
            Decoded(Water3);
            Decoded(Water4);
            Tap("submit");
            Assert.Contains("The products are assigned to the location.", Dialog);
            // Press confirms the success dialog, which returns to the location list.
            Press();
            Assert.Equal("LogisticLocationsActivity", Screen);
            lock (TestHost.Store)
            {
                // Last() is the newest assignment entry for the code.
                Assert.Equal("City store Oslo", (string)TestHost.Store.Assignments["00340000000000000031"].Last()["location"]["name"]);
                Assert.False(TestHost.Store.Assignments.ContainsKey(Water1));
                foreach (var code in new[] { Water3, Water4 })
                    Assert.Equal("City store Oslo", (string)TestHost.Store.Assignments[code].Last()["location"]["name"]);
            }
        }

        [Fact]
        public void ReturnProductsOfAnotherOwner()
        {
            StartAsLogistic();
            Tap("rmaBtn");
            Assert.Equal("Returns centre", Text("title"));
            Row("locationsList", 0);
            Decoded(Water3);
            // The user's own item cannot be returned.
            Assert.Contains("This product is already yours and cannot be returned.", Device.Toasts);
            Decoded(Sparkling2);
            Assert.Equal("1 scans", Text("title_count_label"));
            // Going back with unsent scans asks first, and confirming submits the return.
            Device.Back();
            Assert.Contains("Submit them before leaving?", Dialog);
            Press();
            Assert.Contains("The return is submitted.", Dialog);
            Press();
            lock (TestHost.Store)
                Assert.Equal("Returns centre", (string)TestHost.Store.Assignments[Sparkling2].Last()["location"]["name"]);
        }
    }
}
