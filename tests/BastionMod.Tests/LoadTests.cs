/*
 * Starts the game from prepared folders and checks the log, the status line and the written config
 * file. In the first test there is no config, so defaults are written and reported. In the second
 * the edited settings show in his health, the shotgun's timing and the missing casings.
 */
using System.IO;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>The mod loads, and its settings take effect at the next start.</summary>
    public class LoadTests
    {
        [Fact]
        public void TheModLoadsAndBas10IsASurvivor()
        {
            string game = Start.Folder();
            // Deleting the config first makes the run write a fresh one, which the test then reads
            // back for default values.
            File.Delete(Path.Combine(game, "BepInEx", "config", "com.Sysavan.BAS10.cfg"));
            var lines = Start.In(game, "status");
            Assert.Contains(lines, l => l.Contains("Loading [BAS-10 1.0.0]"));
            Assert.Contains(lines, l => l.Contains("config file written: " + Path.Combine(game, "BepInEx", "config", "com.Sysavan.BAS10.cfg")));
            Assert.Contains(lines, l => l.Contains("content com.Sysavan.BAS10: 1 bodies, 1 survivors, 4 skill families, 20 skills, 24 states, 1 items, 3 buffs, 4 projectiles, 2 effects, 12 unlockables"));
            Assert.Contains(lines, l => l.EndsWith("survivor BastionRobot \"BAS-10\": Primary (BastionReconPrimary, BastionSniperPrimary, BastionShotgunPrimary), Secondary (BastionHealSelf, BastionGrenade), Utility (BastionReconToAssault, BastionReconToBombard), Special (BastionReconToArtillery, BastionReconToDroneArtillery)"));
            // 175 health and 12 damage from the settings, plus the Jade Thrinch he starts with (+20, +2).
            Assert.Contains(lines, l => l.Contains("status BastionRobot(Clone) \"BAS-10\" hp 195.0/195.0 armor 10.0 damage 14.00"));
            Assert.Contains(lines, l => l.Contains("skills BastionReconPrimary(1)/BastionHealSelf(1)/BastionReconToAssault(1)/BastionReconToArtillery(1)"));
            string config = File.ReadAllText(Path.Combine(game, "BepInEx", "config", "com.Sysavan.BAS10.cfg"));
            Assert.Contains("Harvy Mode = false", config);
            Assert.Contains("Bird Moment = Alpha3", config);
        }

        [Fact]
        public void EditedSettingsChangeTheBodyTheShotgunAndTheCasings()
        {
            string game = Start.Folder(new[] { "BOMBARDMULTI" }, "Bastion - Stats|Base Health = 200", "Bastion - Balance|Shotgun Cycle Time = 1.3", "Bastion - Effects|Shell Casings = false");
            // primary=2 picks the third primary, BastionShotgunPrimary, whose shots are the bullet
            // x16 lines.
            var lines = Start.In(game, "--loadout", "primary=2", "status", "hold primary", "wait 3", "status");
            // 220 = the edited base of 200 plus 20 from the starting Thrinch.
            Assert.Contains(lines, l => l.Contains("hp 220.0/220.0"));
            // 1.3 s shots at 1.04 attack speed: a 1.25 s cycle.
            Assert.All(lines.With("bullet x16").Gaps(), gap => Assert.InRange(gap, 1.24f, 1.32f));
            Assert.Empty(lines.With("casings"));
            // The edited value must still be in the config file after the run.
            Assert.Contains("Base Health = 200", File.ReadAllText(Path.Combine(game, "BepInEx", "config", "com.Sysavan.BAS10.cfg")));
        }
    }
}
