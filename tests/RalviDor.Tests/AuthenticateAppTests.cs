/*
 * Walks the product authentication flows of the Android app. A code is typed as brand and serial
 * number or delivered through Scan, and the host's answer for that code picks the next screen:
 * product, result, location, GDTI, agreement or ambassador features. Some tests edit product data
 * in TestHost.Store in place and undo the edit in a finally, so later tests see the data
 * unchanged. SignedIn replaces Start where a logged-in user is needed, and it can also seed a scan
 * history.
 */
using System;
using System.Linq;
using Android.Support.V4.View;
using Android.Widget;
using AndroidHost;
using RalviDor.Droid2015;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class AuthenticateAppTests
    {
        /// <summary>
        /// The tests show Water as "Pure Spring Water 0.5 l" and Sparkling as "Sparkling Water 1
        /// l".
        /// </summary>
        const string Water = "4000000000001", Sparkling = "4000000000002";

        [Fact]
        public void SerialNumberFromTheHomeTabShowsTheProduct()
        {
            Start();
            OpenProduct(0, "NP-1001");
            Assert.True(Shown("Pure Spring Water 0.5 l"));
            Assert.True(Shown("NP-1001"));
            // An answer that is not final yet is asked for again by brand and serial number.
            Back();
            OpenProduct(0, "NP-1039");
            Assert.True(Shown("Slow Water"));
            Back();
            Tap("enterBtn");
            Row("brandsList", 0);
            Type("serialNumber", "NP-1001");
            // The same valid entry fails only because requests fail, and the progress dialog must
            // not outlive the error.
            RequestsFail();
            try { Tap("authenticateBtn"); }
            finally { App.InitializeRestClient(); }
            Assert.Contains("Cannot connect to the server.", Dialog);
            Assert.DoesNotContain("dialog: progress", Device.Show());
        }

        [Fact]
        public void SerialNumberNeedsABrandAndANumberOfThatBrand()
        {
            Start();
            Tap("enterBtn");
            Type("serialNumber", "NP-1001");
            Tap("authenticateBtn");
            Assert.Contains("Please choose the brand.", Dialog);
            Press();
            // The brand at index 1 does not own NP-1001, so the code is unknown and the app
            // returns to MainActivity with the message.
            Device.Item("brandsList", 1);
            Tap("authenticateBtn");
            Assert.Equal("MainActivity", Screen);
            Assert.Contains("This code is not known.", Dialog);
        }

        [Fact]
        public void ScannedCodeOpensTheProductScreenWithItsStatus()
        {
            Start();
            // The scanner decodes nothing, and its progress dialog goes when it closes.
            Tap("scanBtn");
            Assert.DoesNotContain("dialog: progress", Device.Show());
            Scan(Water);
            Assert.Equal("ProductInfoActivity", Screen);
            Assert.True(Shown("Pure Spring Water 0.5 l"));
            // Device.Show dumps the screen as text, so the status is checked by the name of its
            // icon.
            Assert.Contains("image=icon_status_authenticated", Device.Show());
            Back();
            Scan("4000000000003");
            Assert.Equal("Product recalled", Text("title"));
            Assert.Contains("image=icon_status_recall", Device.Show());
            Back();
            Scan("4000000000030");
            Assert.Equal("Already authenticated", Text("title"));
            // A code already authenticated offers to run the check again.
            Assert.True(Shown("re_run_authentication_container"));
            // Each scan whose answer is not final yet gets its own retries.
            Back();
            Scan("4000000000039");
            Assert.Equal("Slow Water", App.LastAuthentication.ProductName);
            Assert.True(App.LastAuthentication.ScanId > 0);
            Back();
            // The second scan of the same code must also end with the final answer and a positive
            // ScanId.
            Scan("4000000000039");
            Assert.Equal("Slow Water", App.LastAuthentication.ProductName);
            Assert.True(App.LastAuthentication.ScanId > 0);
            Back();
            RequestsFail();
            try { Scan(Water); }
            finally { App.InitializeRestClient(); }
            Assert.Contains("Cannot connect to the server.", Dialog);
            Assert.DoesNotContain("dialog: progress", Device.Show());
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void FailedAndUnknownResultsShowWhatTheyOffer()
        {
            Start();
            Scan("4000000000007");
            Assert.Equal("AuthenticationResultActivity", Screen);
            Assert.Equal("Authentication failed", Text("resultTitle"));
            // A failed result hides product info and offers a report, and sending it returns to
            // MainActivity.
            Assert.False(Shown("productInfoBtn"));
            Type("reportBrand", "Nordic Pure");
            Type("reportShop", "Corner Kiosk");
            Type("reportProductType", "Water");
            Tap("reportBtn");
            Assert.Contains("your report is sent", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            Scan("4000000000014");
            Assert.Equal("Unknown authenticity", Text("resultTitle"));
            Assert.StartsWith("This code is not known", Text("resultMessage"));
            // An unknown result is the reverse: product info is offered and there is no report
            // form.
            Assert.True(Shown("productInfoBtn"));
            Assert.False(Shown("reportLayout"));
        }

        [Fact]
        public void BoughtHowAndWhereThenTheProductWithThatShop()
        {
            Start();
            Scan("4000000000023");
            Assert.Equal("AuthenticationLocationActivity", Screen);
            Tap("In a shop");
            Tap("button");
            // The shop list for "In a shop" does not include this shop, and picking a listed one
            // leads to the product screen with its address.
            Assert.False(Shown("Messer Haus Hamburg"));
            Tap("Green Grocer Oslo");
            Tap("button");
            Assert.Equal("ProductInfoActivity", Screen);
            Assert.True(Shown("Karl Johans gate 1, Oslo"));
            Back();
            Scan("4000000000023");
            // An online seller the host does not know ends on the result screen instead.
            Tap("Online");
            Tap("button");
            Tap("Bargain Outlet");
            Tap("button");
            Assert.Equal("AuthenticationResultActivity", Screen);
            Assert.StartsWith("This place is not a known seller", Text("resultMessage"));
        }

        [Fact]
        public void TracedProductShowsItsGdtiScreen()
        {
            Start();
            Scan("4000000000024");
            Assert.Equal("GdtiActivity", Screen);
            Assert.Equal("Nordic Distribution", Text("gdtiName"));
            Assert.Equal("trace@nordicpure.test", Text("gdtiEmail"));
            Tap("productInfoBtn");
            Assert.Equal("ProductInfoActivity", Screen);
            Assert.True(Shown("Traced Water"));
        }

        [Fact]
        public void AmbassadorAgreementActivatesItsCodeOnce()
        {
            Start();
            Scan("4000000000016");
            Assert.Equal("Brand ambassador", Text("resultTitle"));
            Back();
            Scan("4000000000017");
            Assert.Equal("Activation failed", Text("resultTitle"));
            SignedIn();
            Scan("4000000000018");
            Assert.Equal("AgreementActivity", Screen);
            Assert.Equal("I agree to try the product and rate it honestly.", Text("terms_and_conditions"));
            Tap("agreeBtn");
            Assert.Contains("You are now a brand ambassador.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            // The same code was used by the accepted agreement, so agreeing again is refused.
            Scan("4000000000018");
            Tap("agreeBtn");
            Assert.Contains("This code cannot be used for activation.", Dialog);
        }

        [Fact]
        public void AmbassadorFeaturesShowPointsTimeAndGifts()
        {
            Start();
            Scan("4000000000019");
            Assert.Equal("ActivityBAAFeatures", Screen);
            Assert.Equal("40 points", Text("titleView"));
            // The gifts are joined by a newline in one view.
            Assert.True(Shown("Tote bag\nWater bottle"));
        }

        [Fact]
        public void ScanAndSmsLimitsAreAlerted()
        {
            Start();
            Scan("4000000000025");
            Assert.Contains("You have reached the scan limit.", Dialog);
            Press();
            Scan("4000000000026");
            Assert.Contains("You have reached the SMS limit.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
        }

        [Fact]
        public void ExpiredSessionLogsOut()
        {
            var user = SignedIn();
            // The Store is locked because the host may be serving requests meanwhile. Backdating
            // every ticket of the user by a year makes the next call find the session expired.
            lock (TestHost.Store)
            {
                var id = TestHost.Store.Users.First(u => u.Phone == user.Phone).Id;
                foreach (var ticket in TestHost.Store.Tickets.Values.Where(t => t.UserId == id))
                    ticket.Issued = DateTime.UtcNow.AddYears(-1);
            }
            Scan(Water);
            Assert.Contains("Your session has expired.", Dialog);
            Press();
            Assert.False(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
        }

        [Fact]
        public void ProductScreenImagesLinksVideoColourAndFacebookPage()
        {
            Start();
            // Two more images with an original to open.
            var info = (Newtonsoft.Json.Linq.JArray)TestHost.Store.Product(Water)["info"];
            info.Add(Newtonsoft.Json.Linq.JObject.Parse("{ name: 'Label', type: 'Image', content: '~/label.jpg', has_orig: true }"));
            info.Add(Newtonsoft.Json.Linq.JObject.Parse("{ name: 'Crate', type: 'Image', content: '~/crate.jpg', has_orig: true }"));
            try { Scan(Water); }
            finally { info.Last.Remove(); info.Last.Remove(); }
            Assert.True(Shown("Still spring water bottled at the source."));
            Assert.True(Shown("https://nordicpure.test/water"));
            // A row view that the link or an image used is bound again to another cell of its kind,
            // as a scrolled list does: the text shows no link, one tap opens one full image.
            var movement = Device.Ui(() =>
            {
                var list = Device.Find<Stickylistheaders.StickyListHeadersListView>("productInfoList");
                var adapter = (ProductInfoAdapter)list.Adapter;
                // Builds a fresh row view for every text or image cell, keyed by position.
                var rows = Enumerable.Range(0, adapter.Count).Where(i => adapter.Get(i) is TextCell || adapter.Get(i) is ImageCell).ToDictionary(i => i, i => adapter.GetView(i, null, list));
                var link = rows.First(r => r.Value.FindViewById<TextView>(Resource.Id.contentView)?.Text == "https://nordicpure.test/water");
                // Rebinds the link's row view to another cell with the same view type, as list
                // recycling would.
                adapter.GetView(rows.First(r => r.Key != link.Key && adapter.GetItemViewType(r.Key) == adapter.GetItemViewType(link.Key)).Key, link.Value, list);
                var images = rows.Where(r => r.Value.FindViewById(Resource.Id.viewOriginalImage)?.Visibility == Android.Views.ViewStates.Visible).ToList();
                // The first image row's view is rebound to the second image, so its click must
                // open "Crate", not "Label".
                adapter.GetView(images[1].Key, images[0].Value, list);
                images[0].Value.FindViewById(Resource.Id.viewOriginalImage).PerformClick();
                // A null MovementMethod on the reused view means no link handling was left behind.
                return link.Value.FindViewById<TextView>(Resource.Id.contentView).MovementMethod;
            });
            Assert.Null(movement);
            Device.Wait();
            Assert.Contains("title: \"Crate\"", Device.Show());
            Back();
            Assert.Equal("ProductInfoActivity", Screen);
            // The colour shows as its hex text.
            Assert.True(Shown("#1E88E5"));
            var carousel = Device.Find<ViewPager>("viewpager");
            Device.Ui(() => carousel.GetChildAt(0).PerformClick());
            // The first carousel page opens the shop link in another app.
            Assert.Equal("https://nordicpure.test/shop", Device.OtherApps.Last().Data.ToString());
            Device.Ui(() => carousel.CurrentItem = 1);
            Device.Wait();
            // After paging to item 1, the click opens the full-screen image with its _orig file.
            Device.Ui(() => carousel.GetChildAt(0).PerformClick());
            Device.Wait();
            Assert.Equal("FullScreenImageActivity", Screen);
            Assert.Contains("title: \"Bottle\"", Device.Show());
            Assert.Contains("water-1_orig.jpg", Device.Show());
            Back();
            Tap("play");
            Tap("expand");
            Assert.Equal("FullScreenVideoActivity", Screen);
            Back();
            Tap("link");
            Assert.Equal("https://www.facebook.com/nordicpure.test", Device.OtherApps.Last().Data.ToString());
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void ProductScreenNutritionRatingExpertsAndRawMaterials()
        {
            SignedIn();
            // The product's nutrition information has no energy values.
            var nutrition = TestHost.Store.Product(Water)["info"].First(i => (string)i["type"] == "Nutrition Information")["nutrition_info"];
            nutrition["serving_energy"].Parent.Remove();
            try { Scan(Water); }
            finally { nutrition["serving_energy"] = 0; }
            // The slider starts at 50% shown as 250ml, so one step is 1% or 5 ml: one increase
            // gives 51% (255ml).
            Assert.Equal("50% (250ml)", Text("seekTitleView"));
            Tap("increaseQuantity");
            Assert.Equal("51% (255ml)", Text("seekTitleView"));
            Assert.True(Shown("< 5mg"));
            Tap("Sodium");
            Assert.Contains("adults need less than 2 g a day", Dialog);
            Press();
            Tap("ingredientsHeader");
            Assert.Contains("Water from a protected natural spring.", Dialog);
            Press();
            Tap("ratingButton");
            // Rating without choosing a value is refused, and a chosen 4 is sent without a dialog.
            Assert.Contains("Please choose a rating first.", Dialog);
            Press();
            Type("ratingBar", "4");
            Tap("ratingButton");
            Assert.Null(Dialog);
            Assert.StartsWith("Average rating: ", Text("ratingText"));
            Assert.True(Shown("Raw materials"));
            Assert.True(Shown("Nordic Glass\nFjordveien 2, Bergen, Norway, 5003"));
            Tap("arrow");
            Assert.Contains("title: \"Ingrid Berg, hydrologist\"", Device.Show());
            Assert.True(Shown("Minerals and purity are tested every month."));
            Back();
            // "#n" picks the match with zero-based index n, so "arrow#1" is the second arrow, as
            // "productName#21" is the 22nd row.
            Tap("arrow#1");
            Assert.True(Shown("EU organic control body, renewed every year."));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void HistoryPagesInFromTheServiceAndTheCacheAndReopensAScan()
        {
            // 21 seeded scans plus the new one make 22. The first page shows 20, and scrolling
            // loads the last 2.
            SignedIn(Enumerable.Repeat(Sparkling, 21).ToArray());
            Scan("4000000000023");
            Tap("In a shop");
            Tap("button");
            Tap("Green Grocer Oslo");
            Tap("button");
            Back();
            Device.Menu("history");
            Device.Wait();
            var list = Device.Find<ListView>("products_list");
            Assert.Equal(20, list.Count);
            // The newest scan, Reseller Water, is first.
            Assert.Equal("Reseller Water", Text("productName"));
            Device.Scroll("products_list");
            Device.Wait();
            Assert.Equal(22, list.Count);
            Assert.Equal("Sparkling Water 1 l", Text("productName#21"));
            Tap("Reseller Water");
            Assert.Equal("ProductInfoActivity", Screen);
            // The shop picked on this phone lives in its cache; the service still has none.
            Assert.True(Shown("Karl Johans gate 1, Oslo"));
            // The support button is not shown for this product.
            Assert.False(Shown("supportBtn"));
        }
    }
}
