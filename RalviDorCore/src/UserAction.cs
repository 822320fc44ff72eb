/*
 * Records user actions in a local SQLite table and uploads them to the server in batches. Each row
 * stores its action and sync status as strings, mapped to and from enums through lookup
 * dictionaries that are rebuilt on every access. A logged row starts as "added", except an
 * ambassador activation, which starts as "wait" and is sent right after its insert. PostAsync
 * moves every "added" row to "wait" and then sends all "wait" rows. Rows become "sent" only after
 * a non-null server response, so a failed send leaves them "wait" for the next attempt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

using SQLite;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class UserAction
	{
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public DateTime DateUtc { get; set; }
        public String Action { get; set; }
        public String Url { get; set; }
        public String SerialNumber { get; set; }
        public String Barcode { get; set; }
        public String AuthenticateResult { get; set; }
        public long? ScanId { get; set; }
        public String TabName { get; set; }
        public String LabelName { get; set; }
        public int? VideoPercent { get; set; }
        public String ErrorMessage { get; set; }
        [MaxLength(10000)]
        public String StackTrace { get; set; }
        public String Brand { get; set; }
        public String Shop { get; set; }
        public String Product { get; set; }
        public int? LabelId { get; set; }
        public int? ParticipantId { get; set; }
        public int? Latitude { get; set; }
        public int? Longitude { get; set; }
        public int? Accuracy { get; set; }
        /// <summary>
        /// Holds one of the strings in SyncStatuses; the SyncStatusType property reads and writes
        /// it.
        /// </summary>
        public string SyncStatus { get; set; }

        [Ignore]
        public UserActionType ActionType { 
            get {
                // First throws InvalidOperationException if Action holds a string that is not in
                // Actions, including null.
                return GetActionType(Action);
            }
            set {
                Action = Actions [value];
            }
        }

        [Ignore]
        public SyncStatusType SyncStatusType
        {   get         {
                // A reverse lookup by value, so a null or unknown SyncStatus makes First throw.
                return SyncStatuses.First(s => s.Value == SyncStatus).Key;
            }
            set         {
                SyncStatus = SyncStatuses [value];            
            }
        }

        [Ignore]
        public bool ShouldBeAnimated  {
            get {
                // A video counts only when watched to the end: a percent of 100 or more gives
                // true, while 60 or no percent gives false; every other action gives true.
                if (ActionType == UserActionType.ViewVideo)  {
                    if (VideoPercent != null)
                            return VideoPercent >= 100;
                    else
                        return false;
                } else {
                    return true;
                }
            }
        }

        public static UserActionType GetActionType(String actionName)
        {
            return Actions.First(a => a.Value == actionName).Key;
        }

        public static String GetActionName(UserActionType actionType)
        {
            return Actions [actionType];
        }
            
        /// <summary>
        /// A new dictionary is built on each read, so every lookup allocates; a key missing here
        /// makes the indexer throw KeyNotFoundException in the ActionType setter and in Log.
        /// </summary>
        private static Dictionary<UserActionType, string> Actions 
		{
			get
            {
                return new Dictionary<UserActionType, string>() 
                {
                    { UserActionType.FirstStart, "FIRSTSTART" },
                    { UserActionType.ViewHowTo, "VIEWHOWTO" },
                    { UserActionType.ViewAboutUs, "VIEWABOUTUS" },
                    { UserActionType.ViewSettings, "VIEWSETTINGS" },
                    { UserActionType.SaveSettings, "SAVESETTINGS" },
                    { UserActionType.ChangePassword, "CHANGEPASSWORD" },
                    { UserActionType.ViewPrivacySettings, "VIEWPRIVACYSETTINGS" },
                    { UserActionType.SavePrivacySettings, "SAVEPRIVACYSETTINGS" },
                    { UserActionType.OpenLiveChat, "OPENLIVECHAT" },
                    { UserActionType.SendMessage, "SENDMESSAGE" },
                    { UserActionType.NoBarcodeViewBrands, "NOBARCODEVIEWBRANDS" },
                    { UserActionType.NoBarcodeSelectBrand, "NOBARCODESELECTBRAND" },
                    { UserActionType.NoBarcodeEnterNumber, "NOBARCODEENTERNUMBER" },
                    { UserActionType.ScanProduct, "SCANPRODUCT" },
                    { UserActionType.AuthenticationResult, "AUTHENTICATIONRESULT" },
                    { UserActionType.ViewTab, "VIEWTAB" },
                    { UserActionType.ViewImage, "VIEWIMAGE" },
                    { UserActionType.ViewOriginalImage, "VIEWORIGINALIMAGE" },
                    { UserActionType.ViewLabel, "VIEWLABEL" },
                    { UserActionType.ViewVideo, "VIEWVIDEO" },
                    { UserActionType.NetworkError, "NETWORKERROR" },
                    { UserActionType.ReportSent, "REPORTSENT" },
                    { UserActionType.ViewHistory, "VIEWHISTORY" },
                    { UserActionType.StartRegistrationProcess, "STARTREGISTRATIONPROCESS" },
                    { UserActionType.FinishRegistrationProcess, "FINISHREGISTRATIONPROCESS" },
                    { UserActionType.OpenLink, "OPENLINK" },
                    { UserActionType.FollowFacebook, "FOLLOWFACEBOOK" },
                    { UserActionType.RateProduct, "RATEPRODUCT" },
                    { UserActionType.RegisterFacebook, "REGISTERFACEBOOK" },
                    { UserActionType.UserRegistration, "MOBILEUSERREGISTRATION" },
                    { UserActionType.RegisterProduct, "REGISTERPRODUCT" },
                    { UserActionType.EnterProductInformation, "ENTERPRODUCTINFO" },
                    { UserActionType.Gift, "RECEIVEDGIFT" },
                    { UserActionType.AmbassadorActivation, "AMBASSADORAUTHENTICATION" },
                    { UserActionType.AgreementAccepted, "AGREEMENTACCEPTED" },
                    { UserActionType.CCFRContest, "CCFRCONTEST" },
                    { UserActionType.ChatAccepted, "CHATACCEPTED" },
                    { UserActionType.RequestExtendedWarranty, "REQUESTEXTENDEDWARRANTY" },
                    { UserActionType.SubmitPurchase, "SUBMITPURCHASE" },
                    { UserActionType.PurchasePhoto, "PURCHASEPHOTO" },
                    { UserActionType.VideoClick, "VIDEOCLICK" },
                    { UserActionType.VideoComplete, "VIDEOCOMPLETE" },
                };
            }
        }

        private static Dictionary<SyncStatusType, string> SyncStatuses
        {
            get
            {
                return new Dictionary<SyncStatusType, string>()
                {
                    { SyncStatusType.Added, "added" },
                    { SyncStatusType.Wait, "wait" },
                    { SyncStatusType.Sent, "sent" },
                };
            }
        }

        /// <summary>
        /// Supplies the names written to TabName for ViewTab entries; a TabType missing here throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<TabType, string> Tabs
        {
            get
            {
                var tabs = new Dictionary<TabType, string>();
                tabs.Add(TabType.AuthenticityCheck, "AuthenticityCheck");
                tabs.Add(TabType.ProductSafety, "ProductSafety");
                tabs.Add(TabType.ProductInsights, "ProductInsights");
                return tabs;
            }
        }


        public bool SystemAction 
        {
            get 
            {
                return IsSystemAction(this.ActionType);
            }
        }

        public static void Log(UserActionType action)
        {
            Log(action, null);
        }

        public static void Log(UserActionType action, String url)
        {
            Log(new UserAction()
                {
                    ActionType = action,
                    Url = url
                });
        }

        /// <summary>
        /// Logs a ViewTab row carrying the tab's name and the scan it belongs to.
        /// </summary>
        public static void Log(TabType tabType, Int64 scanId)
        {
            Log(new UserAction()
                {
                    ActionType = UserActionType.ViewTab,
                    TabName = Tabs[tabType],
                    ScanId = scanId
                });
        }

        /// <summary>
        /// Stamps the time and initial status, then inserts without awaiting the result; an
        /// ambassador activation is sent once its insert has finished.
        /// </summary>
        public static void Log(UserAction userAction)
        {
            // Reading ActionType and then indexing Actions throws before anything is stored if
            // Action is not a known name.
            Console.WriteLine("LOG UA: " + Actions[userAction.ActionType]);
            userAction.DateUtc = DateTime.UtcNow;
            userAction.SyncStatusType = userAction.ActionType == UserActionType.AmbassadorActivation ?
                SyncStatusType.Wait : SyncStatusType.Added;
            // The insert task is not awaited, so Log returns before the row is stored, and insert
            // failures do not reach the caller.
            var insert = DataContext.Instance.DB.InsertAsync(userAction);
            if (userAction.ActionType == UserActionType.AmbassadorActivation)
                insert.ContinueWith(t => SendAsync());
        }
            
        /// <summary>
        /// A single UPDATE moves every row with the current status; the method always returns true,
        /// so PostAsync always goes on to send.
        /// </summary>
        private async static Task<bool> UpdateStatusAsync(SyncStatusType currentStatus, SyncStatusType newStatus)
        {
            await DataContext.Instance.DB.ExecuteAsync(
                    "UPDATE UserAction SET SyncStatus=? WHERE SyncStatus=?",
                    SyncStatuses[newStatus],
                    SyncStatuses[currentStatus]
                ).ConfigureAwait(false);
            return true;
        }

        public async static Task PostAndNotWait()
        {
            await PostAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Rows already in "wait", from earlier failed sends or from ambassador activations, go out
        /// together with the newly promoted ones.
        /// </summary>
        public async static Task<RewardPointsModel> PostAsync()
        {
            if (await UpdateStatusAsync(SyncStatusType.Added, SyncStatusType.Wait))
                return await sendAsync().ConfigureAwait(false);
            return null;
        }
	
        /// <summary>
        /// The send runs on a task started by Task.Factory.StartNew. Unwrap makes the returned task
        /// complete when the inner async send finishes, not merely when it starts. The reward
        /// result is discarded.
        /// </summary>
        public async static Task SendAsync()
        {
            await Task.Factory.StartNew(async () => 
            {
                return await sendAsync();
            }).Unwrap();
        }

        private async static Task<RewardPointsModel> sendAsync()
        {
            List<UserAction> actionsForLog = await DataContext.Instance.DB.QueryAsync<UserAction>(
                "SELECT * FROM UserAction WHERE SyncStatus=?", SyncStatuses[SyncStatusType.Wait]).ConfigureAwait(false);
            // With no rows waiting, no request is made and null is returned.
            if (actionsForLog.Count > 0)
            {
                // If LogAsync throws, the exception propagates and the rows stay in "wait", just
                // as they do after a null response.
                RewardPointsModel response = await SyncLogRequest.Create(actionsForLog).LogAsync();
                // Only the rows sent here are marked sent; rows that reached "wait" after the query
                // above go with the next send.
                if (response != null)
                {
                    actionsForLog.ForEach(a => a.SyncStatusType = SyncStatusType.Sent);
                    await DataContext.Instance.DB.UpdateAllAsync(actionsForLog).ConfigureAwait(false);
                    return response;
                }
            }
            return null;
        }

		/// <summary>
		/// Only these four action types return true; SystemAction applies this check to the row's
		/// own type.
		/// </summary>
		public static bool IsSystemAction (UserActionType actionType)
		{
			if (actionType == UserActionType.ViewAboutUs      ||
			    actionType == UserActionType.ViewHowTo        ||
			    actionType == UserActionType.UserRegistration ||
			    actionType == UserActionType.RegisterFacebook)
				return true;
			else
				return false;
		}

        public static UserAction GetLastAction(String actionName)
        {
            // Blocks the calling thread on .Result, loads every row with that action name, and
            // returns the last one in the order the query yields them, or null if none match.
            return DataContext.Instance.DB.Table<UserAction>().Where(a => a.Action.Equals(actionName)).ToListAsync().Result.LastOrDefault();
        }
		
	}
}
