/*
 * Runs with and without the Ancient Scepter and BetterUI plugins and checks what the mod registers
 * with each. With the scepter it checks the skill replacements, the tank form's stats, model and
 * sounds, and the start-with-scepter setting. With BetterUI it checks seven proc coefficients.
 * Runs without a plugin expect no mention of it.
 */
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>The tank form with Ancient Scepter, and BetterUI's proc coefficients.</summary>
    public class PluginTests
    {
        [Fact]
        public void WithTheScepterBas10DeploysAsATank()
        {
            var lines = Start.In(Start.Unlocked(), "--with", "scepter", "--skin", "3", "give ITEM_ANCIENT_SCEPTER", "wait 0.1", "status", "tap utility", "wait 0.8", "status",
                "move 0,1", "wait 1", "status", "move 0,0", "tap utility", "wait 0.6", "status");
            // Both utilities are replaced, and the bombard one also gets its own icon.
            Assert.Contains(lines, l => l.Contains("AncientScepter: BastionReconToAssaultTank replaces BastionReconToAssault on BastionRobot"));
            Assert.Contains(lines, l => l.Contains("AncientScepter: BastionReconToBombardTank replaces BastionReconToBombard on BastionRobot, icon iconBombardTank"));
            var statuses = lines.With("status ");
            Assert.Contains("BastionReconToAssaultTank(1)", statuses[0]);
            Assert.Contains(lines, l => l.Contains("buff +BastionTank on BastionRobot(Clone)"));
            // 10 + 20 root + 30 tank armor; 60% of 8.4 speed, and he drives.
            Assert.Contains("armor 60.0 damage 14.00 attackSpeed 1.04 moveSpeed 5.04", statuses[1]);
            // One second of forward driving at 5.04 should move him 4.5 to 5.1 along z.
            Assert.InRange(Start.Vector(statuses[2], " at ")[2], 4.5f, 5.1f);
            // The treads grow in (the Alloyed skin's wire variant) as the rear legs shrink, and the engine runs while he drives.
            Assert.Contains("model wears meshBastion.optic.Wire,BastionTreads.Wire head scale (1.00,1.00,1.00) leg scale (0.00,0.00,0.00)", lines.With("model wears")[2]);
            // Exactly one engine loop sound plays while he moves.
            Assert.Single(lines.Between("move 0,1", "move 0,0").With("sound Play_MULT_move_loop"));
            Assert.Contains(lines.After("tap utility"), l => l.Contains("buff -BastionTank"));
            // The last status, after he leaves the tank, shows recon's 10 armor and the full 8.4
            // speed.
            Assert.Contains("armor 10.0 damage 14.00 attackSpeed 1.04 moveSpeed 8.40", statuses[3]);
        }

        [Fact]
        public void StartWithAncientScepterGivesOneAndWithoutThePluginNothingIsRegistered()
        {
            // Without --with scepter the setting gives nothing and no scepter skills register. The
            // utility is then the plain root: 10 + 20 = 30 armor and no movement.
            var given = Start.In(Start.Folder(null, "Bastion|Start With Ancient Scepter = true"), "--with", "scepter", "wait 0.1", "status");
            Assert.Single(given.With("item +1 ITEM_ANCIENT_SCEPTER for PlayerMaster(Clone) (1)"));

            var without = Start.In(Start.Folder(null, "Bastion|Start With Ancient Scepter = true"), "tap utility", "wait 0.8", "status");
            Assert.Empty(without.With("AncientScepter"));
            Assert.Empty(without.With("ITEM_ANCIENT_SCEPTER"));
            Assert.Contains("armor 30.0 damage 14.00 attackSpeed 1.04 moveSpeed 0.00", without.With("status ").Single());
        }

        [Fact]
        public void BetterUIGetsTheSevenPrimariesProcCoefficients()
        {
            var lines = Start.Example("--with", "betterui");
            var added = lines.With("BetterUI: proc coefficient");
            // Each of the seven primaries gets one line, and three of them are checked by name and
            // value.
            Assert.Equal(7, added.Count);
            Assert.Contains(added, l => l.EndsWith("SYSAVAN_BASTION_PRIMARY_RECON_SHOTGUN_NAME SYSAVAN_BASTION_PROC_PELLET = 0.5"));
            Assert.Contains(added, l => l.EndsWith("SYSAVAN_BASTION_PRIMARY_ASSAULT_NAME SYSAVAN_BASTION_PROC_BULLET = 0.75"));
            Assert.Contains(added, l => l.EndsWith("SYSAVAN_BASTION_PRIMARY_DRONE_NAME SYSAVAN_BASTION_PROC_SHELL = 1"));

            var without = Start.Example();
            Assert.Empty(without.With("BetterUI"));
            Assert.Contains(without, l => l.Contains("spawn BastionRobot(Clone)"));
        }
    }
}
