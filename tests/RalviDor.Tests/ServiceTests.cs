/*
 * Integration tests that drive the app's service models against a live backend and check what they
 * write to the shared local database. Each test first builds a Session, which later calls appear
 * to depend on, and some tests sign up or log in. Service calls go through Ok<T>, which takes a
 * method with success and failure callbacks. Local writes are read back through Until, a getter
 * plus a condition whose result is then used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalviDor.Core;
using Xunit;
using static RalviDor.Tests.TestHost;

namespace RalviDor.Tests
{
    public class ServiceTests
    {
        [Fact]
        public async Task PurchasePhotosAreAddedRemovedAndKeptLocally()
        {
            // A fresh sign-up keeps this user's purchase list to the one purchase made below, so
            // Single on the first page holds.
            var session = new Session();
            await session.SignUp();
            var purchase = new PurchaseModel { Barcode = "4000000000008", PurchaseDate = DateTime.UtcNow.AddMonths(-1).ToShortServerFormat() };
            var created = await Ok<BasePurchaseModel>(purchase.Purchase);
            var receipt = new PurchaseImageModel { PurchaseId = created.Id.Value, Url = "receipt-1.jpg", IsReceipt = true };
            await Ok<BasePurchaseModel>(receipt.Add);
            await Ok<BasePurchaseModel>(new PurchaseImageModel { PurchaseId = created.Id.Value, Url = "product-1.jpg" }.Add);
            // The receipt is removed after the product photo is added, so only the product photo
            // should remain.
            await Ok<BasePurchaseModel>(receipt.Remove);
            // The server copy shows the removal before the purchase is stored locally.
            var stored = (await PurchaseModel.GetPurchasesAsync(0)).Purchases.Single();
            Assert.Empty(stored.ReceiptPhotos);
            UserPurchase.Add(stored);
            // The condition accepts any result, so this only waits until the purchase can be read
            // back locally.
            var local = await Until(() => UserPurchase.GetById(created.Id.Value), p => true);
            // The local row keeps the product photo and drops the removed receipt.
            Assert.Equal("product-1.jpg", local.ProductPhotosList.Single());
        }

        [Fact]
        public async Task LoggedActionsAreSyncedWithTheService()
        {
            // This post happens before sign-up and before the three logs below.
            new Session();
            await UserAction.PostAsync();
            var session = new Session();
            await session.SignUp();
            UserAction.Log(UserActionType.UserRegistration);
            // The same action type is logged twice, and each call is expected to add its own row.
            UserAction.Log(UserActionType.UserRegistration);
            UserAction.Log(new UserAction { ActionType = UserActionType.ScanProduct, Latitude = 59913900, Longitude = 10752200 });
            // The count uses at least three rather than exactly three because earlier rows in the
            // shared table may also be marked added.
            await Until(() => DataContext.Instance.DB.Table<UserAction>().Where(a => a.SyncStatus == "added").CountAsync(), n => n >= 3);
            // An action that reaches "wait" while the log request is being made goes with the next one.
            var late = new UserAction { ActionType = UserActionType.ScanProduct, DateUtc = DateTime.UtcNow, SyncStatusType = SyncStatusType.Wait };
            HttpClientFactory.Get = () =>
            {
                // The Id check limits the insert to the first client request, because the row has
                // an Id once it is stored.
                if (late.Id == 0)
                    DataContext.Instance.DB.InsertAsync(late).Wait();
                session.Use();
                return HttpClientFactory.Get();
            };
            await UserAction.PostAsync();
            // The late row was written while the post was already under way, so it is left in Wait
            // for a later post.
            Assert.Equal(SyncStatusType.Wait, (await DataContext.Instance.DB.GetAsync<UserAction>(late.Id)).SyncStatusType);

            UserAction.Log(UserActionType.AmbassadorActivation);
            // This first wait only confirms that the action is logged, and the next one waits
            // until it is sent.
            await Until(() => Task.FromResult(UserAction.GetLastAction("AMBASSADORAUTHENTICATION")), a => true);
            await Until(() => Task.FromResult(UserAction.GetLastAction("AMBASSADORAUTHENTICATION")), a => a.SyncStatusType == SyncStatusType.Sent);
            await UserAction.PostAndNotWait();

            // A request built by hand is sent twice, once through Ok and once through LogAsync.
            var log = SyncLogRequest.Create(new List<UserAction> { new UserAction { ActionType = UserActionType.ScanProduct, DateUtc = DateTime.UtcNow } });
            await Ok<RewardPointsModel>(log.Log);
            await Ok<RewardPointsModel>(RewardPointsModel.GetPoints);
            Assert.True((await log.LogAsync()).IsSuccess);
        }

        [Fact]
        public async Task RewardEventsAreKeptLocally()
        {
            new Session();
            var events = await SystemRewardsModel.GetRewardsAsync();
            Assert.Contains(events.Events, e => e.Name == "Norway scan bonus");
            await SystemRewardsModel.StoreToLocalDb(events);
            // Every event returned by the service is expected to be stored as a local row.
            Assert.Equal(events.Events.Count, (await SystemRewardEvent.GetAllAsync()).Count);
            UserAction.Log(new UserAction { ActionType = UserActionType.AuthenticationResult, Latitude = 59913200, Longitude = 10752200 });
            await Until(() => Task.FromResult(UserAction.GetLastAction("AUTHENTICATIONRESULT")), a => a.Latitude == 59913200);
            // Logging an authentication result at these coordinates is expected to earn no points
            // there.
            Assert.Equal(0, await SystemRewardEvent.PointsForEventAsync(UserActionType.AuthenticationResult, 59913200, 10752200));
            // The registration reward read from the service has period Once.
            Assert.Equal(EventPeriodType.Once, (await Ok<SystemRewardsModel>(SystemRewardsModel.Get)).Events.Single(e => e.ActionType == UserActionType.UserRegistration).PeriodType);
        }

        [Fact]
        public async Task RedeemTypesAreListedForThePhonesSystem()
        {
            new Session();
            Assert.True((await Ok<RedeemRewardResponse>(new RedeemRewardModel { PhoneOs = "Android 9" }.GetRedeemRewardTypes)).HasRedeemRewards);
        }

        [Fact]
        public async Task ChatMessagesAreReadBackByChannel()
        {
            new Session();
            // Only enabled channels are used, and the first one is taken.
            var care = (await Ok<ChannelsModel>(ChannelsModel.GetAll)).Channels.First(c => c.Enabled);
            var sent = await Ok<SendMessageResponse>(new LocalMessageModel { ChannelId = care.Id, Text = "Is this bottle genuine?" }.Send);
            foreach (var message in (await Ok<MessagesResponse>((ok, fail) => LocalMessageModel.GetMessages(0, ok, fail))).Messages)
                await ChatMessage.Add(message);
            // The app's tests share this local database, so other rows may stand beside these.
            Assert.Contains(sent.Id, (await ChatMessage.GetAllAsync(care.Id)).Select(m => m.Id));
            // GetLastAsync for a channel returns that channel's row with the highest Id.
            Assert.Equal((await ChatMessage.GetAllAsync(care.Id)).Max(m => m.Id), (await ChatMessage.GetLastAsync(care.Id)).Id);
            // With no channel given, it returns the highest Id across all channels.
            Assert.Equal((await ChatMessage.GetAllAsync()).Max(m => m.Id), (await ChatMessage.GetLastAsync()).Id);
        }

        [Fact]
        public async Task AssignedProductsAreKeptForTheirLocation()
        {
            var session = new Session();
            await session.LogIn("+4915100000002", "logistic1");
            var location = (await Ok<LogisticLocationResponse>((ok, fail) => LogisticLocationResponse.Get(false, ok, fail))).Locations.First();
            var item = await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "010400000000001121A009" }.Get);
            var root = new AssignProductViewModel();
            // AddNewProduct reports success for the databar that was just looked up.
            Assert.True(root.AddNewProduct("010400000000001121A009", item));
            AssignProductList.InsertOrUpdate(location.Id, root);
            // Storing the list under the location gives it exactly one child, the product added
            // above.
            Assert.Equal(1, (await Until(() => AssignProductList.GetModelByLocationId(location.Id), m => true)).ChildrenCount);
            var empty = await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "00340000000000000055" }.Get);
            // A lookup of the second databar reports a Multipack item.
            Assert.Equal(LogisticItemType.Multipack, empty.ItemType);
        }
    }
}
