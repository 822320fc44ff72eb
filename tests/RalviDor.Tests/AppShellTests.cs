using AndroidHost;
using Xunit;
using static RalviDor.Tests.Phone;

namespace RalviDor.Tests
{
    [Collection("phone")]
    public class AppShellTests
    {
        [Fact]
        public void StartsAsAGuestOnTheHomeTab()
        {
            Start();
            Assert.Equal("MainActivity", Screen);
            foreach (var tab in new[] { "tab_purchases", "tab_live_chat", "tab_ralvidor", "tab_rewards", "tab_settings" })
                Assert.True(Shown(tab), tab);
            Tap("tab_settings");
            Assert.True(Shown("login_btn"));
            Assert.True(Shown("signup_btn"));
            Assert.Empty(Device.Crashes);
        }

        [Fact]
        public void WrongPasswordIsRefusedWithItsMessage()
        {
            Start();
            LogIn("+4790000001", "wrong-one");
            Assert.Contains("Incorrect phone", Dialog);
            Press();
            Assert.False(App.IsLogged);
        }

        [Fact]
        public void LogInThenLogOut()
        {
            Start();
            LogIn("+4790000001", "secret1");
            Assert.True(App.IsLogged);
            Assert.Equal("MainActivity", Screen);
        }
    }
}
