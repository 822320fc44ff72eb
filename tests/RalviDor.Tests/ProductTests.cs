/*
 * Calls the product service models directly, with no phone UI. Each test opens a Session to scan
 * or sign up, and TestHost.Ok turns a method that takes success and failure callbacks into an
 * awaitable result. Results are then checked against the records in Store. Writes to the local
 * phone cache are not awaited, so Until repeats a read until its predicate accepts the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalviDor.Core;
using Xunit;
using static RalviDor.Tests.TestHost;

namespace RalviDor.Tests
{
    public class ProductTests
    {
        [Fact]
        public async Task AuthenticateByCodeAndAnswerItsQuestion()
        {
            var session = new Session();
            var scan = await session.Scan("4000000000001");
            Assert.Equal(AitResponseStatus.Databar, scan.AitStatus);
            Assert.Equal("Pure Spring Water 0.5 l", scan.ProductName);
            Assert.Equal("Nordic Pure", scan.BrandName);
            Assert.True(scan.ChatModuleEnabled && scan.FacebookModuleEnabled);
            Assert.NotNull(scan.RewardEventForAction(UserActionType.AuthenticationResult));
            // The one info entry with supplier data is edited in place and given a second
            // supplier. The second supplier has only a name and a postcode.
            var suppliers = scan.ProductInfoCollection.Single(i => i.SupplierInfo != null);
            suppliers.SupplierInfo[0].sEmail = "glass@nordicglass.test";
            suppliers.SupplierInfo.Add(new RawMaterial { sName = "Fjord Caps", sPostCode = "5004" });
            // The two values set on the new supplier come out next to each other, one per line, so
            // its empty fields are left out of the joined text.
            Assert.EndsWith("glass@nordicglass.test\nFjord Caps\n5004", RawMaterial.ParseRawMeterialFields(suppliers));
            // Approving with a matching answer marks the scan as answered in the store.
            await Ok<BaseResponse>(new AuthenticateModel { ScanId = scan.ScanId, InformationMatchProduct = true }.Approve);
            Assert.True((bool)Store.Scans.Single(s => (long)s["id"] == scan.ScanId)["is_answered"]);
        }

        [Fact]
        public async Task AuthenticateByBrandAndSerialNumber()
        {
            // Without a country, unlike the app's requests.
            new Session();
            // Authenticates by brand id and serial number instead of a code.
            var scan = await new AuthenticateModel { BrandId = 2, SerialNumber = "AC-77", Language = "en" }.AuthenticateRequestAsync();
            Assert.Equal("Chef Knife 20 cm", scan.ProductName);
        }

        [Fact]
        public async Task EveryStatusTheAppRoutesOnCountsAsASuccess()
        {
            var session = new Session();
            // Every seeded product is scanned, and the status the service returns must equal the
            // status seeded for it.
            foreach (var product in Store.List("products"))
                Assert.Equal((string)product["status"], (await session.Scan((string)product["code"])).Status);
        }

        [Fact]
        public async Task ScanHistoryByIdsAndKeptOnThePhone()
        {
            var session = new Session();
            await session.SignUp();
            var scan = await session.Scan("4000000000002");
            // The service first gives the ids of earlier scans, and those ids then fetch the scans
            // themselves.
            var ids = await Ok<ScanIdResponse>(ScanModel.PreviousIds);
            Assert.Equal(scan.ScanId, (await ScanModel.GetPreviousScansAsync(ids.ScanIds)).Scans.Single().ScanId);
            Assert.True((await Ok<ModulesResponse>((ok, fail) => ScanModel.EnabledModules(scan.ChannelId, ok, fail))).RatingModuleEnabled);

            // A scan without a date is kept with the time it was stored.
            UserScan.Add("5901234123457", new AuthenticateResponse { ScanId = 4242 });
            // Add is not awaited, so the read is repeated until it returns.
            var kept = await Until(() => UserScan.GetByScanIdAsync(4242), s => true);
            Assert.True(kept.ScanDateUtc > DateTime.UtcNow.AddHours(-1));
            // A missing brand name reads back as an empty string.
            Assert.Equal("", kept.Content.BrandName);
            Assert.Contains(await UserScan.GetAllAsync(), s => s.ScanId == 4242 && s.Barcode == "5901234123457");
        }

        [Fact]
        public async Task RatingIsReadBeforeRating()
        {
            var session = new Session();
            var scan = await session.Scan("4000000000002");
            var rating = new RatingModel { ScanId = scan.ScanId, Barcode = "4000000000002", Rating = 4 };
            // Reads the current count of raters, rates once, and expects the count to be one
            // higher.
            var before = (await Ok<RatingResponse>(rating.GetRating)).PeopleAmount;
            Assert.Equal(before + 1, (await Ok<RatingResponse>(rating.Rate)).PeopleAmount);
        }

        [Fact]
        public async Task IngredientAndNutritionTextsComeFromTheServiceThenTheLocalCache()
        {
            new Session();
            var fetched = await Ok<IngredientResponse>(new IngredientModel { Id = 1, Language = "de", TS = 1 }.GetDescription);
            Assert.Equal("Wasser aus einer geschützten Quelle.", fetched.Ingredient.Description);
            // A local entry with TS 5 is stored. A later request with the same TS gets the local
            // text instead of the service text.
            IngredientDescription.UpdateOrInsert(new IngredientModel { Id = 77, Language = "en", Description = "Kept on the phone", TS = 5 });
            await Until(() => IngredientDescription.GetByLanguage(77, "en"), d => true);
            var cached = await Ok<IngredientResponse>(new IngredientModel { Id = 77, Language = "en", TS = 5 }.GetDescription);
            Assert.Equal("Kept on the phone", cached.Ingredient.Description);

            var stuff = await Ok<StuffResponse>(new StuffModel { Id = 2, Language = "en", TS = 1 }.GetDescription);
            Assert.StartsWith("Part of salt", stuff.Stuff.Description);
        }

        [Fact]
        public async Task LabelSchemaKeepsOnlyImageLabels()
        {
            var session = new Session();
            var scan = await session.Scan("4000000000001");
            var schema = await Ok<ProductInfoSchemaModel>((ok, fail) => ProductInfoSchemaModel.GetSchema(scan.ScanId, ok, fail));
            // After filtering, exactly one label remains, and it is worth 15 points.
            schema.FilterImageLabels();
            Assert.Equal(15, schema.Labels.Single().RewardPoints);
        }

        [Fact]
        public async Task ScannerImageIsUploadedInChunksAndSentForTheScan()
        {
            var session = new Session();
            var scan = await session.Scan("4000000000002");
            var path = Path.GetTempFileName();
            // 250000 zero bytes are written. The stored upload must be exactly that long, which
            // shows that every chunk arrived.
            File.WriteAllBytes(path, new byte[250000]);
            var uploaded = await Ok<UploadPictureResponse>((ok, fail) => UploadPictureModel.Upload(path, "shot.jpg", ok, fail));
            Assert.EndsWith("/files/shot.jpg", uploaded.FileUrl);
            Assert.Equal(250000, Store.Uploads["shot.jpg"].Count);

            new ScannerCapturedImageModel { ScanId = scan.ScanId, ImageUrl = uploaded.FileUrl, FilePath = path }.Send();
            // Sending removes the local image file, so the test waits until the file is gone.
            await Until(() => Task.FromResult(File.Exists(path)), exists => !exists);
            Assert.Equal(uploaded.FileUrl, (string)Store.Scans.Single(s => (long)s["id"] == scan.ScanId)["image_url"]);
        }

        [Fact]
        public async Task BrandsShopsNearbyAndProductTypesForAReport()
        {
            new Session();
            var brand = (await Ok<BrandsResponse>(ReportModel.GetBrands)).Brands.Single(b => b.Name == "Alpen Craft");
            Assert.Equal(CountryDisplayType.SingleCountry, brand.AuthenticityCheckCountryDisplay);
            var shop = (await Ok<LocationsResponse>((ok, fail) => ReportModel.GetLocations(59915000, 10757000, 50, ok, fail))).Locations.First();
            Assert.Equal("Corner Kiosk", shop.Name);
            Assert.Single((await Ok<ProductTypesResponse>((ok, fail) => ReportModel.GetProductTypes(brand.Id, ok, fail))).ProductTypes);
        }
    }
}
