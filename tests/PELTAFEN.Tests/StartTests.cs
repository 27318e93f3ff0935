using System.IO;
using System.Linq;
using Xunit;

namespace PELTAFEN.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(ServerFixture server) : base(server) { }

        [Fact]
        public void AppStarts_RegistersTheDevice_AndOpensTheLauncher()
        {
            Screen = global::Android.StandIn.Device.Screen();
            Shows("MainActivity", "btnAdmin", "btnScoreKeeper", "txtTourneyId", "btnTournament");
            Assert.Single(Server.Seen("/api/Device"));
            // The database file may sit directly in DataDir or in a subfolder, so both places are
            // checked.
            Assert.True(File.Exists(Path.Combine(DataDir, "peltafen.db3")) || Directory.EnumerateFiles(DataDir, "peltafen.db3", SearchOption.AllDirectories).Any());
        }
    }
}
