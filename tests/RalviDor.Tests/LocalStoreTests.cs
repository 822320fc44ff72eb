using System;
using System.Threading.Tasks;
using RalviDor.Core;
using Xunit;

namespace RalviDor.Tests
{
    public class LocalStoreTests
    {
        [Fact]
        public async Task ScanHistoryIsKeptInTheLocalDatabase()
        {
            var scan = new AuthenticateResponse { ScanId = 4242, IsAnswered = true, ChannelId = 7 };
            UserScan.Add("5901234123457", scan);

            UserScan stored = null;
            for (int i = 0; i < 50 && stored == null; i++)
            {
                stored = (await UserScan.GetAllAsync()).Find(s => s.ScanId == 4242);
                if (stored == null) await Task.Delay(20);
            }

            Assert.NotNull(stored);
            Assert.Equal("5901234123457", stored.Barcode);
            Assert.Equal(7, stored.ChannelId);
            Assert.Equal(4242, stored.Content.ScanId);
        }
    }
}
