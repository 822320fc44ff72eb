/*
 * Drives the live chat tab of the app running on the phone test host and checks each result twice:
 * once on screen, and once in the messages held by TestHost.Store. The helpers read rows by
 * numbered view ids, read the unread badge of the first channel on the UI thread, and open a
 * channel by its row index. Every read or write of the store happens under a lock on the store
 * object. The class is in the "phone" collection, so xUnit never runs these tests at the same time
 * as the other tests that share the device.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Views;
using Android.Widget;
using AndroidHost;
using RalviDor.Droid2015;
using Newtonsoft.Json.Linq;
using RalviDor.Core;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class ChatAppTests
    {
        /// <summary>
        /// Returns the newest outcome message owned by this device ("d" + App.DeviceId), or null
        /// when there is none. Tests compare its id before and after a send to see whether the send
        /// reached the store.
        /// </summary>
        static JObject LastMessage()
        {
            lock (TestHost.Store)
                return TestHost.Store.Messages.LastOrDefault(m => (string)m["owner"] == "d" + App.DeviceId && (int)m["type"] == (int)MessageType.Outcome);
        }

        /// <summary>
        /// Reads the texts of the view id and its numbered copies ("id", "id#1", "id#2" and so on,
        /// up to 50) and stops at the first one that Text cannot find. Three shown rows give three
        /// strings, and no rows give an empty array.
        /// </summary>
        static string[] Rows(string id)
        {
            return Enumerable.Range(0, 50).Select(i => { try { return Text(i == 0 ? id : id + "#" + i); } catch (DeviceException) { return null; } })
                .TakeWhile(t => t != null).ToArray();
        }

        /// <summary>
        /// The unread count the system channel's row shows (none when hidden).
        /// </summary>
        static string SystemUnread()
        {
            return Device.Ui(() =>
            {
                // Row 0 of the channel list is the system channel, so its badge is read from the
                // first child.
                var count = Device.Find<ListView>("live_chat_channels").GetChildAt(0).FindViewById<TextView>(Resource.Id.live_chat_channel_count);
                // A hidden badge reads as "0", so the polling test can always parse the value as
                // an int.
                return count.Visibility == ViewStates.Visible ? count.Text : "0";
            });
        }

        /// <summary>
        /// Goes through the chat tab first, so this works from any screen. Row 0 is the system
        /// channel and row 1 is the next enabled channel.
        /// </summary>
        static void OpenChannel(int row)
        {
            Tap("tab_live_chat");
            Row("live_chat_channels", row);
            Tap("live_chat_channels_button");
        }

        [Fact]
        public void ChatTabListsTheSystemChannelAndTheEnabledOnes()
        {
            Start();
            Tap("tab_live_chat");
            Assert.Equal(new[] { "RalviDor Pty Ltd.", "Alpen Craft service" }, Rows("item_title"));
            Assert.Equal("Open chat", Text("live_chat_channels_button"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void AfterLogOutTheChatNoLongerShowsTheUsersMessages()
        {
            Start();
            LogIn("+4790000001", "secret1");
            OpenChannel(1);
            Type("live_chat_message", "Sent before logging out");
            Tap("live_chat_send_button");
            Assert.Contains("Sent before logging out", Rows("live_chat_item_text"));
            // Logout is called straight on the current activity on the UI thread. Device.Wait lets
            // the work it starts finish before the channel is opened again.
            Device.Ui(() => ((BaseActivity)Device.Current).Logout());
            Device.Wait();
            OpenChannel(1);
            Assert.DoesNotContain("Sent before logging out", Rows("live_chat_item_text"));
        }

        [Fact]
        public void SendAMessageAndSeeTheOfflineReply()
        {
            Start();
            OpenChannel(1);
            Assert.True(Shown("live_chat_message"));
            var before = LastMessage();
            // Sending an empty message must add no outcome message and show no dialog.
            Tap("live_chat_send_button");
            Assert.Equal(before?["id"], LastMessage()?["id"]);
            Assert.Null(Dialog);

            Type("live_chat_message", "Is my knife genuine?");
            Tap("live_chat_send_button");
            var texts = Rows("live_chat_item_text");
            // The user's text is the second-to-last row and the offline reply is the last row.
            Assert.Equal("Is my knife genuine?", texts[^2]);
            Assert.Equal("Our support is offline now. We will answer as soon as we can.", texts[^1]);
            Assert.Equal("", Text("live_chat_message"));
            Assert.Equal("Is my knife genuine?", (string)LastMessage()["text"]);
            // The channel in list row 1 is stored under channel id 2.
            Assert.Equal(2, (int)LastMessage()["channel_id"]);
        }

        [Fact]
        public void WithSupportOnlineNoOfflineReplyShows()
        {
            Start();
            OpenChannel(0);
            Type("live_chat_message", "Hello system");
            Tap("live_chat_send_button");
            var texts = Rows("live_chat_item_text");
            Assert.Contains("Hello system", texts);
            Assert.DoesNotContain("Our support is offline now. We will answer as soon as we can.", texts);
        }

        [Fact]
        public void AnAnswerArrivesThroughTheService()
        {
            Start();
            OpenChannel(0);
            // The answer is put straight into the store as an incoming message for this device on
            // the system channel, as if an agent had written it.
            lock (TestHost.Store)
                TestHost.Store.Messages.Add(new JObject
                {
                    ["id"] = TestHost.Store.NextId(), ["owner"] = "d" + App.DeviceId, ["channel_id"] = ChatModel.SystemChannelId, ["text"] = "An agent answers",
                    ["type"] = (int)MessageType.Income, ["ts"] = "2026-01-01T10:00:00Z"
                });
            // A message the user sends before the next poll comes after the answer.
            Type("live_chat_message", "Are you there?");
            Tap("live_chat_send_button");
            // Leaving the chat tab and coming back reloads the channel list, so the badge read
            // next is current.
            Tap("tab_settings");
            Tap("tab_live_chat");
            int unread = int.Parse(SystemUnread());
            // The service asks for new messages every AppConfig.RequestChatMessagesInterval.
            var clock = Stopwatch.StartNew();
            // Checks the badge every 200 ms until it changes or one poll interval plus 10 s has
            // passed. If it never changes, the assert below fails.
            while (SystemUnread() == unread.ToString() && clock.ElapsedMilliseconds < AppConfig.RequestChatMessagesInterval + 10000)
                Thread.Sleep(200);
            Assert.True(int.Parse(SystemUnread()) > unread);

            Row("live_chat_channels", 0);
            Tap("live_chat_channels_button");
            // The author list lines up with the text list row for row. An index of -1 here would
            // make the next line throw.
            var answer = System.Array.IndexOf(Rows("live_chat_item_text"), "An agent answers");
            Assert.Equal("RalviDor Pty Ltd.", Rows("live_chat_item_author")[answer]);
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void ProductScreenChatButtonOpensTheProductsChannel()
        {
            Start();
            OpenProduct(1, "AC-77");
            Tap("supportBtn");
            Assert.Equal("MainActivity", Screen);
            Assert.True(Shown("live_chat_message"));
            Type("live_chat_message", "About this knife");
            Tap("live_chat_send_button");
            var sent = LastMessage();
            Assert.Equal("About this knife", (string)sent["text"]);
            Assert.Equal(2, (int)sent["channel_id"]);
            // A message started from the product screen carries the scan id of the last
            // authentication.
            Assert.Equal(App.LastAuthentication.ScanId, (long?)sent["scanid"]);
            Assert.Empty(Device.Crashes);
        }
    }
}
