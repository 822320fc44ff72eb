/*
 * Walks the warranty and purchase flows on the phone: the purchase wizard from the product screen,
 * its checks on dates and e-mail, leaving it half way, activating by code, editing a rejected
 * purchase, and custom product information. Each flow is checked on screen and then in the
 * purchase or scan records of TestHost.Store. A user's purchases are found under the owner key "u"
 * plus the user's id.
 */
using System;
using System.Linq;
using AndroidHost;
using Newtonsoft.Json.Linq;
using RalviDor.Droid2015;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class PurchaseAppTests
    {
        /// <summary>
        /// Returns deep clones of the matching purchases, taken under the lock, so later assertions
        /// read a fixed snapshot.
        /// </summary>
        static JObject[] PurchasesOf(string phone)
        {
            lock (TestHost.Store)
            {
                var owner = "u" + TestHost.Store.Users.Single(u => u.Phone == phone).Id;
                return TestHost.Store.Purchases.Where(p => (string)p["owner"] == owner).Select(p => (JObject)p.DeepClone()).ToArray();
            }
        }

        [Fact]
        public void RegisterAPurchaseFromTheProductScreen()
        {
            var phone = SignedIn().Phone;
            OpenProduct(1, "AC-77");
            Tap("warranyButton");
            Assert.Equal("PurchaseActivity", Screen);
            Assert.Equal("Chef Knife 20 cm", Text("purchaseProductName"));
            Type("purchaseEmail", "erik@mail.test");
            Tap("purchaseNextButton");
            Assert.Equal("Photos of the receipt", Text("purchasePhotosTitle"));
            // The camera button and the gallery button each add one photo. The first photo step is
            // for the receipt and the second is for the product.
            Tap("purchaseCameraButton");
            Assert.Equal("1 photos", Text("purchasePhotosCount"));
            Tap("purchaseNextButton");
            Assert.Equal("Photos of the product", Text("purchasePhotosTitle"));
            Tap("purchaseGalleryButton");
            Tap("purchaseNextButton");
            // The summary counts the photos from both steps: one plus one.
            Assert.Equal("Photos: 2", Text("summaryPhotos"));
            Assert.Equal("E-mail: erik@mail.test", Text("summaryEmail"));
            Tap("purchaseSubmitButton");
            Assert.Contains("Your purchase is registered.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);

            var sent = Assert.Single(PurchasesOf(phone));
            // A new purchase is stored as pending, with one photo in each list.
            Assert.Equal("pending", (string)sent["purchase_status"]);
            Assert.Single(sent["receipt_photos"]);
            Assert.Single(sent["product_photos"]);

            Tap("tab_purchases");
            Assert.Equal("Chef Knife 20 cm", Text("purchaseProductTitle"));
            Assert.Equal("Warranty: pending", Text("warrantyStatus"));
            // A pending purchase ignores taps.
            Row("purchasesList", 0);
            Assert.Equal("MainActivity", Screen);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void LeavingAPurchaseHalfWayAsksFirst()
        {
            var phone = SignedIn().Phone;
            OpenProduct(1, "AC-77");
            Tap("warranyButton");
            // Going back or closing from the menu half way asks first. Press(false) declines and
            // stays on the step, and Press() confirms, leaves, and stores nothing.
            Tap("purchaseNextButton");
            Device.Back();
            Assert.Contains("Cancel this purchase registration?", Dialog);
            Press(false);
            Assert.Equal("Photos of the receipt", Text("purchasePhotosTitle"));
            Device.Menu("menu_close");
            Assert.Contains("Cancel this purchase registration?", Dialog);
            Press();
            Assert.Equal("ProductInfoActivity", Screen);
            Assert.Empty(PurchasesOf(phone));
        }

        [Fact]
        public void CommonInfoRefusesAFutureDateAndAWrongEmail()
        {
            SignedIn();
            OpenProduct(1, "AC-77");
            Tap("warranyButton");
            // A purchase date three days ahead is refused.
            Type("purchaseDate", DateTime.UtcNow.AddDays(3).ToString("yyyy-MM-dd"));
            Tap("purchaseNextButton");
            Assert.Contains("not later than today", Dialog);
            Press();
            Type("purchaseDate", "2025-11-15");
            Type("purchaseEmail", "no-at-sign");
            Tap("purchaseNextButton");
            Assert.Contains("valid phone number or e-mail", Dialog);
            Press();
            // An empty e-mail is accepted. The three Next taps pass both photo steps empty and
            // reach the summary.
            Type("purchaseEmail", "");
            Tap("purchaseNextButton");
            Tap("purchaseNextButton");
            Tap("purchaseNextButton");
            Assert.Equal("Purchase date: 11/15/2025", Text("summaryPurchaseDate"));
            // The summary shows the warranty ending two years after the entered purchase date.
            Assert.Equal("Warranty until: 11/15/2027", Text("summaryWarranty"));
        }

        [Fact]
        public void AGuestIsAskedToSignInBeforeAWarranty()
        {
            Start();
            OpenProduct(1, "AC-77");
            Tap("warranyButton");
            Assert.Contains("Please log in or sign up first.", Dialog);
            Press();
            Assert.Equal("ProductInfoActivity", Screen);
            Tap("tab_purchases");
            Assert.Equal("Log in to register purchases and see their warranties here.", Text("guestMessageText"));
        }

        [Fact]
        public void ActivateAWarrantyByCode()
        {
            var phone = SignedIn().Phone;
            Scan("4000000000038");
            Back();
            OpenProduct(1, "AC-12");
            Tap("warranyButton");
            Assert.Equal("WarrantyActivationByCodeActivity", Screen);
            // Activating with an empty code is refused and stores nothing.
            Tap("warrantyActivateButton");
            Assert.Contains("Enter the activation code.", Dialog);
            Press();
            Assert.Empty(PurchasesOf(phone));
            Type("warrantyCode", "AC-12");
            Tap("warrantyActivateButton");
            Assert.Contains("Your warranty is activated.", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            // A matching code stores the purchase as accepted right away.
            Assert.Equal("accept", (string)Assert.Single(PurchasesOf(phone))["purchase_status"]);
        }

        [Fact]
        public void EditARejectedPurchaseFromTheListAndResubmit()
        {
            var phone = SignedIn().Phone;
            OpenProduct(1, "AC-12");
            Tap("warranyButton");
            // A code that does not match is still stored, as a rejected purchase.
            Type("warrantyCode", "AC-99");
            Tap("warrantyActivateButton");
            Assert.Contains("This code does not match the product.", Dialog);
            Press();
            Assert.Equal("reject", (string)Assert.Single(PurchasesOf(phone))["purchase_status"]);

            Back();
            Tap("tab_purchases");
            Row("purchasesList", 0);
            Assert.Equal("PurchaseActivity", Screen);
            // A loaded purchase opens on its summary and is not sent again unchanged.
            Assert.Equal("Activation code: AC-99", Text("summaryActivationCode"));
            Assert.False(Device.Find("purchaseSubmitButton").Enabled);
            // Three Back taps return to the first step. The code is changed there, and three Next
            // taps lead back to the summary.
            Tap("purchaseBackButton");
            Tap("purchaseBackButton");
            Tap("purchaseBackButton");
            Type("purchaseActivationCode", "AC-12");
            Tap("purchaseNextButton");
            Tap("purchaseNextButton");
            Tap("purchaseNextButton");
            Tap("purchaseSubmitButton");
            Assert.Contains("Thank you", Dialog);
            Press();
            Assert.Equal("MainActivity", Screen);
            var edited = Assert.Single(PurchasesOf(phone));
            Assert.Equal("accept", (string)edited["purchase_status"]);
            Assert.Equal("AC-12", (string)edited["sn"]);
        }

        [Fact]
        public void EnterAndSubmitCustomProductInformation()
        {
            SignedIn();
            // The phone has no location fix yet.
            var fix = Android.Locations.LocationManager.DeviceLastKnownLocation;
            var lastLocation = typeof(AitLocationManager).GetProperty("LastLocation");
            var known = lastLocation.GetValue(AitLocationManager.Instance);
            Android.Locations.LocationManager.DeviceLastKnownLocation = null;
            lastLocation.SetValue(AitLocationManager.Instance, null);
            try { OpenProduct(1, "AC-12"); }
            finally { Android.Locations.LocationManager.DeviceLastKnownLocation = fix; lastLocation.SetValue(AitLocationManager.Instance, known); }
            Assert.Empty(Device.Crashes);
            Tap("TakePhoto");
            Assert.Equal("CustomProductInfoPreviewActivity", Screen);
            Assert.Equal("Product Image (+10 points)", Text("title"));
            // Submitting before the required photo is taken is refused.
            Tap("customInfoSubmit");
            Assert.Contains("Please fill in all required fields.", Dialog);
            Press();
            // Tapping the first row takes the photo.
            Row("customInfoList", 0);
            Assert.Equal("Photo added", Text("details"));
            Tap("customInfoSubmit");
            Assert.Contains("your information is sent", Dialog);
            Press();
            Assert.Equal("ProductInfoActivity", Screen);
            lock (TestHost.Store)
            {
                // The newest scan with custom information must hold one label whose content is the
                // URL of the uploaded file.
                var labels = TestHost.Store.Scans.Last(s => s["custom_info"] != null)["custom_info"]["labels"];
                Assert.Contains("/files/", (string)Assert.Single(labels)["content"]);
            }
        }
    }
}
