using System.IO;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    public class LoadTests
    {
        [Fact]
        public void TheModLoadsAndBas10IsASurvivor()
        {
            string game = Start.NewGameFolder();
            var lines = Start.ExampleIn(game, "status");
            Assert.Contains(lines, l => l.Contains("content com.Sysavan.BAS10: 1 bodies, 1 survivors, 4 skill families"));
            Assert.Contains(lines, l => l.Contains("status BastionRobot(Clone) hp 195.0/195.0")); // 175 + the Jade Thrinch's 20
            Assert.Contains(lines, l => l.Contains("skills BastionReconPrimary(1)/BastionHealSelf(1)/BastionReconToAssault(1)/BastionReconToArtillery(1)"));
            Assert.True(File.Exists(Path.Combine(game, "BepInEx", "config", "com.Sysavan.BAS10.cfg")));
        }
    }
}
