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
        public async Task PurchaseWithPhotosIsRegisteredAndKeptLocally()
        {
            var session = new Session();
            await session.SignUp();
            var scan = await session.Scan("4000000000008");
            var purchase = new PurchaseModel { ScanId = scan.ScanId, Barcode = "4000000000008", PurchaseDate = DateTime.UtcNow.AddMonths(-1).ToShortServerFormat(), ContactEmail = " " };
            var created = await Ok<BasePurchaseModel>(purchase.Purchase);
            Assert.Equal(PurchaseStatus.Pending, created.PurchaseStatusCode);
            purchase.Id = created.Id;
            purchase.ActivationCode = "AC-77";
            Assert.Equal(PurchaseStatus.Accepted, (await Ok<BasePurchaseModel>(purchase.UpdatePurchase)).PurchaseStatusCode);

            var receipt = new PurchaseImageModel { PurchaseId = created.Id.Value, Url = "receipt-1.jpg", IsReceipt = true };
            await Ok<BasePurchaseModel>(receipt.Add);
            await Ok<BasePurchaseModel>(new PurchaseImageModel { PurchaseId = created.Id.Value, Url = "product-1.jpg" }.Add);
            await Ok<BasePurchaseModel>(receipt.Remove);

            var stored = (await PurchaseModel.GetPurchasesAsync(0)).Purchases.Single();
            Assert.Empty(stored.ReceiptPhotos);
            Assert.Equal("Chef Knife 20 cm", stored.ProductName);
            Assert.Equal(24, stored.MaxManufacturerWarranty);
            UserPurchase.Add(stored);
            var local = await Until(() => UserPurchase.GetById(created.Id.Value), p => true);
            Assert.Equal(PurchaseStatus.Accepted, local.PurchaseStatus);
            Assert.Equal("product-1.jpg", local.ProductPhotosList.Single());
        }

        [Fact]
        public async Task PurchaseOutsideTheWarrantyHasExpired()
        {
            var session = new Session();
            await session.SignUp();
            var old = new PurchaseModel { Barcode = "4000000000008", PurchaseDate = DateTime.UtcNow.AddYears(-3).ToShortServerFormat() };
            Assert.Equal(PurchaseStatus.Expired, (await Ok<BasePurchaseModel>(old.Purchase)).PurchaseStatusCode);
            await Fails<BasePurchaseModel>("wrong_purchase_object", new PurchaseModel { Barcode = "999" }.Purchase);
        }

        [Fact]
        public async Task LoggedActionsEarnPointsByTheSeededEvents()
        {
            new Session();
            await UserAction.PostAsync();
            var session = new Session();
            await session.SignUp();
            UserAction.Log(UserActionType.UserRegistration);
            UserAction.Log(UserActionType.UserRegistration);
            UserAction.Log(new UserAction { ActionType = UserActionType.ScanProduct, Latitude = 59913900, Longitude = 10752200 });
            await Until(() => DataContext.Instance.DB.Table<UserAction>().Where(a => a.SyncStatus == "added").CountAsync(), n => n >= 3);
            Assert.Equal(60, (await UserAction.PostAsync()).PointsCount.Accepted);

            UserAction.Log(UserActionType.AmbassadorActivation);
            await Until(() => Task.FromResult(UserAction.GetLastAction("AMBASSADORAUTHENTICATION")), a => true);
            await UserAction.SendAsync();
            await Until(() => Task.FromResult(UserAction.GetLastAction("AMBASSADORAUTHENTICATION")), a => a.SyncStatusType == SyncStatusType.Sent);
            await UserAction.PostAndNotWait();

            var log = SyncLogRequest.Create(new List<UserAction> { new UserAction { ActionType = UserActionType.ScanProduct, DateUtc = DateTime.UtcNow } });
            Assert.Equal(75, (await Ok<RewardPointsModel>(log.Log)).PointsCount.Accepted);
            Assert.Equal(75, (await Ok<RewardPointsModel>(RewardPointsModel.GetPoints)).PointsCount.Accepted);
            Assert.Equal(85, (await log.LogAsync()).PointsCount.Accepted);
        }

        [Fact]
        public async Task RewardEventsAreKeptLocally()
        {
            new Session();
            var events = await SystemRewardsModel.GetRewardsAsync();
            Assert.Contains(events.Events, e => e.Name == "Norway scan bonus");
            await SystemRewardsModel.StoreToLocalDb(events);
            Assert.Equal(events.Events.Count, (await SystemRewardEvent.GetAllAsync()).Count);
            Assert.Equal(EventPeriodType.Once, (await Ok<SystemRewardsModel>(SystemRewardsModel.Get)).Events.Single(e => e.ActionType == UserActionType.UserRegistration).PeriodType);
        }

        [Fact]
        public async Task RedeemARewardWithAcceptedPoints()
        {
            var session = new Session();
            await session.SignUp();
            var log = SyncLogRequest.Create(new List<UserAction> { new UserAction { ActionType = UserActionType.UserRegistration, DateUtc = DateTime.UtcNow } });
            await Ok<RewardPointsModel>(log.Log);
            var redeem = await Ok<RedeemRewardResponse>(new RedeemRewardModel().GetRedeemRewardTypes);
            Assert.Equal(50, redeem.AcceptedPoints);
            var cinema = new RedeemRewardActivationModel { RedeemRewardId = redeem.RedeemRewardTypes.Single(t => t.Points == 200).Id, Email = "me@mail.test" };
            Assert.False((await Answer<BaseResponse>(cinema.ActivateRedeem)).IsSuccess);
            var coffee = new RedeemRewardActivationModel { RedeemRewardId = redeem.RedeemRewardTypes.Single(t => t.Points == 30).Id, Email = "me@mail.test" };
            await Ok<BaseResponse>(coffee.ActivateRedeem);
            Assert.Equal(20, (await RewardPointsModel.GetPointsAsync()).PointsCount.Accepted);
        }

        [Fact]
        public async Task ChatMessageIsStoredAndTheSupportAnswerArrives()
        {
            var session = new Session();
            var channels = (await Ok<ChannelsModel>(ChannelsModel.GetAll)).Channels;
            var care = channels.First(c => c.Enabled);
            Assert.True((await Ok<SupportStatusResponse>((ok, fail) => ClientStatusModel.GetSupportStatus(care.Id, ok, fail))).Online);
            Assert.Contains(channels, c => c.Enabled && c.Id != care.Id);
            new ClientStatusModel(care.Id, ClientStatus.ChatOpened).Send();
            var sent = await Ok<SendMessageResponse>(new LocalMessageModel { ChannelId = care.Id, Text = "Is this bottle genuine?" }.Send);

            var messages = await Ok<MessagesResponse>((ok, fail) => LocalMessageModel.GetMessages(0, ok, fail));
            Assert.Equal(new[] { sent.Id, sent.Id + 1 }, messages.Messages.Select(m => m.Id));
            Assert.Equal("Is this bottle genuine?", messages.Messages[0].Text);
            Assert.Equal(MessageType.Income, messages.Messages[1].MessageType);
            foreach (var message in messages.Messages)
                await ChatMessage.Add(message);
            // The app's tests share this local database, so other rows may stand beside these.
            var stored = (await ChatMessage.GetAllAsync(care.Id)).Select(m => m.Id).ToList();
            Assert.Contains(sent.Id, stored);
            Assert.Contains(sent.Id + 1, stored);
            foreach (var channel in messages.Channels)
                await ChatChannel.InserOrUpdate(new ChatChannel { Id = channel.Id, Name = channel.Name });
            await Until(ChatChannel.GetAllAsync, all => channels.All(c => all.Any(s => s.Id == c.Id)));
            Assert.Empty((await Ok<MessagesResponse>((ok, fail) => LocalMessageModel.GetMessages(sent.Id + 1, ok, fail))).Messages);
        }

        [Fact]
        public async Task OfflineSupportAnswersThatItIsOffline()
        {
            new Session();
            var alpen = (await Ok<ChannelsModel>(ChannelsModel.GetAll)).Channels.Single(c => c.Name == "Alpen Craft service");
            Assert.False((await Ok<SupportStatusResponse>((ok, fail) => ClientStatusModel.GetSupportStatus(alpen.Id, ok, fail))).Online);
            await Ok<SendMessageResponse>(new LocalMessageModel { ChannelId = alpen.Id, Text = "Hello?" }.Send);
            var answer = (await Ok<MessagesResponse>((ok, fail) => LocalMessageModel.GetMessages(0, ok, fail))).Messages.Last();
            Assert.Contains("offline", answer.Text);
        }

        [Fact]
        public async Task LogisticsAssignsScannedItemsToALocation()
        {
            var session = new Session();
            await session.LogIn("+4915100000002", "logistic1");
            var location = (await Ok<LogisticLocationResponse>((ok, fail) => LogisticLocationResponse.Get(false, ok, fail))).Locations.First();
            Assert.Equal("Returns centre", (await Ok<LogisticLocationResponse>((ok, fail) => LogisticLocationResponse.Get(true, ok, fail))).Locations.Single().Name);
            Assert.Equal(LogisticItemType.Multipack, (await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "00340000000000000017" }.Get)).ItemType);
            Assert.Equal(LogisticItemType.Multilevel, (await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "00340000000000000024" }.Get)).ItemType);
            Assert.Equal(9, (await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "010400000000002821B002" }.Get)).OwnerId);

            var item = await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "010400000000001121A009" }.Get);
            Assert.Equal(LogisticItemType.Databar, item.ItemType);
            Assert.Equal(7, item.OwnerId);
            var root = new AssignProductViewModel();
            Assert.True(root.AddNewProduct("010400000000001121A009", item));
            Assert.False(root.AddNewProduct("010400000000001121A009", item));
            var assign = root.ToApiModel();
            assign.LocationId = location.Id;
            Assert.False((await Ok<AssignProductResponse>(assign.Assign)).ContainsError);
            var again = await Ok<LogisticInfoResponse>(new LogisticInfo { Databar = "010400000000001121A009" }.Get);
            Assert.Equal(location.Name, again.Assignments.Single().Location.Name);

            AssignProductList.InsertOrUpdate(location.Id, root);
            Assert.Equal(1, (await Until(() => AssignProductList.GetModelByLocationId(location.Id), m => true)).ChildrenCount);
        }

        [Fact]
        public async Task LogisticsNeedsTheLogisticRole()
        {
            var session = new Session();
            await session.SignUp();
            await Fails<LogisticInfoResponse>("missed_role_mobile_logistic", new LogisticInfo { Databar = "00340000000000000017" }.Get);
        }
    }
}
