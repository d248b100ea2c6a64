/*
 * Covers how BAS-10 is unlocked and how achievements are earned, by running the example and
 * reading its grant, unlock, interact and purchase lines, plus profile.txt. Several tests run the
 * program more than once on one folder. Whatever a run grants is written to that folder's profile
 * and is seen by the later runs. Because Between and After cut output at the first echo of a
 * command, a command repeated later in a run is matched at its first use.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>Awakening the dormant BAS-10, and the achievements with what they unlock.</summary>
    public class UnlockTests
    {
        [Fact]
        public void TheDormantBas10AwakensOnlyForBas10AnUnlockerOrAThrinchHolder()
        {
            // The folder starts with no unlockables, so Commando depends only on holding
            // BastionGanymede.
            string game = Start.Folder();
            var lines = Start.In(game, "--body", "CommandoBody", "--stage", "foggyswamp", "interact BastionUnlockable", "give BastionGanymede",
                "interact BastionUnlockable", "wait 2", "status", "interact BastionUnlockable");
            // The first interact, made before the item is given, is refused.
            Assert.Contains(lines.After("interact BastionUnlockable"), l => l.Contains("interact BastionUnlockable(Clone) by CommandoBody(Clone): refused"));
            // The stretch from the item gift to "wait 2" holds only the second interact's output.
            var awakened = lines.Between("give BastionGanymede", "wait 2");
            // granted locates the grant. The character unlock and the removal of one
            // BastionGanymede must follow on the next two lines, in that order.
            int granted = awakened.FindIndex(l => l.Contains("achievement granted SYSAVAN_BASTION_UNLOCK_ACHIEVMENT"));
            Assert.Contains("unlocked SYSAVAN_BASTION_CHARACTER_UNLOCKABLE", awakened[granted + 1]);
            Assert.Contains("item -1 BastionGanymede for PlayerMaster(Clone) (0)", awakened[granted + 2]);
            // activation is everything after "wait 2": the status and the third interact.
            var activation = lines.After("wait 2");
            Assert.Contains(lines, l => l.Contains("sound BAS10_Transform @BastionUnlockable(Clone)"));
            Assert.Contains(lines, l => l.Contains("effect LevelUpEffect at (12.00,2.20,18.00) scale 1.5"));
            Assert.True(lines.With("effect Hitspark1").Count > 3);
            Assert.Contains(activation, l => l.Contains("bird at (11.44,2.00,18.21) wearing meshGanymede in matGanymede under BastionUnlockable(Clone)"));
            // The third interact, made after the awakening, is refused.
            Assert.Contains(activation, l => l.Contains("refused")); // one awakening only
            // The unlock is written to this folder's profile.txt, in the same line format
            // Start.Folder uses.
            Assert.Contains("unlockable SYSAVAN_BASTION_CHARACTER_UNLOCKABLE", File.ReadAllText(Path.Combine(game, "UserProfiles", "profile.txt")));

            // BAS-10 himself is not refused, even after one BastionGanymede is removed.
            var bas10 = Start.Example("--stage", "foggyswamp", "give BastionGanymede -1", "interact BastionUnlockable");
            Assert.Contains(bas10, l => l.Contains("interact BastionUnlockable(Clone) by BastionRobot(Clone)") && !l.Contains("refused"));

            // A profile that already holds CHARACTER lets Commando buy it without the item.
            var unlocker = Start.In(Start.Folder(new[] { "CHARACTER" }), "--body", "CommandoBody", "--stage", "foggyswamp", "interact BastionUnlockable");
            Assert.Contains(unlocker, l => l.Contains("purchase LOCKEDBAS10_NAME by CommandoBody(Clone)"));
            // The unlockable is not spawned on golemplains at all.
            Assert.Empty(Start.Example("--stage", "golemplains").With("BastionUnlockable"));
        }

        [Fact]
        public void EachAchievementIsGrantedByItsDeedAndUnlocksItsReward()
        {
            // Base Damage 100 lets the single hits below kill their targets.
            string game = Start.Folder(null, "Bastion - Stats|Base Damage = 100");
            var lines = Start.In(game, "--difficulty", "monsoon", "teleporter charge", "teleporter start", "wait 10.5", "hit Lemurian 9999",
                "spawn TitanGoldBody 0,0,10", "hit TitanGold 99999", "spawn TitanGoldBody 0,0,10", "hit TitanGold 99999 GoldGatController",
                "offering accept", "offering reject", "meridian", "threshold", "gameover StandardLoss", "gameover ObliterationEnding",
                "spawn LemurianBody 0,0,10", "spawn LemurianBody 0,0,11", "spawn LemurianBody 0,0,12", "spawn LemurianBody 0,0,13", "spawn LemurianBody 0,0,14",
                "spawn LemurianBody 0,0,15", "hit Lemurian 999", "hurt 170", "hit Lemurian 999", "hit Lemurian 999", "hit Lemurian 999", "hit Lemurian 999", "hit Lemurian 999");
            // Granted joins the grant lines between two echoes. With the first match rule, "spawn
            // TitanGoldBody 0,0,10" as an end point means the next spawn after the start command.
            string Granted(string deed, string until) => string.Join("\n", lines.Between(deed, until).With("achievement granted"));
            Assert.Contains("CONSERVATION", Granted("teleporter charge", "teleporter start"));
            Assert.Equal("", Granted("wait 10.5", "spawn TitanGoldBody 0,0,10")); // the boss fell 10.5 s after it was summoned
            // The first gold titan, killed by a plain hit, grants nothing. The second, hit with
            // GoldGatController, grants CROWDFUNDER.
            Assert.Equal("", Granted("hit TitanGold 99999", "spawn TitanGoldBody 0,0,10"));
            Assert.Contains("CROWDFUNDER", Granted("hit TitanGold 99999 GoldGatController", "offering accept"));
            Assert.Contains("DECOMPILE", Granted("offering accept", "offering reject"));
            Assert.Contains("PURGE", Granted("offering reject", "meridian"));
            Assert.Contains("MERIDIAN", Granted("meridian", "threshold"));
            Assert.Contains("ULTIMA", Granted("threshold", "gameover StandardLoss"));
            // A standard loss grants nothing, while the obliteration ending grants MASTERY.
            Assert.Equal("", Granted("gameover StandardLoss", "gameover ObliterationEnding"));
            Assert.Contains("MASTERY", Granted("gameover ObliterationEnding", "spawn LemurianBody 0,0,10"));
            // The first kill came at full health, so only the five below a quarter count.
            var lastResort = lines.After("hurt 170");
            // Six Lemurians are spawned and the first is killed before "hurt 170". The grant must
            // come on the line right after the fifth and last kill that follows the damage.
            Assert.Equal(lastResort.FindLastIndex(l => l.Contains("death LemurianBody")) + 1, lastResort.FindIndex(l => l.Contains("achievement granted SYSAVAN_BASTION_LASTRESORT_ACHIEVEMENT")));
            Assert.Equal(5, lastResort.With("death LemurianBody").Count);
            Assert.Contains(lines, l => l.Contains("unlocked SYSAVAN_BASTION_LASTRESORT_UNLOCKABLE"));

            // The same folder now holds the unlocks from the first run, so secondary 1 is accepted
            // without a loadout message.
            var quick = Start.In(game, "--loadout", "secondary=1", "teleporter start", "hit Lemurian 9999", "tap utility", "wait 1", "teleporter charge");
            Assert.Contains(quick, l => l.Contains("achievement granted SYSAVAN_BASTION_QUICK_KILL_ACHIEVEMENT"));
            Assert.DoesNotContain(quick, l => l.Contains("loadout:")); // the grenade, unlocked by Last Resort, can be chosen now
            Assert.Empty(quick.With("CONSERVATION")); // reconfigured this stage (and already earned)

            var drones = Start.In(Start.Folder(new[] { "DRONEBUDDY" }), "--loadout", "special=1", "equip DroneBackup", "use", "tap special", "wait 0.8",
                "aim 0,0,10", "tap primary", "wait 2", "use");
            // The first "use", made before the special is tapped, earns nothing.
            Assert.Empty(drones.Between("use", "tap special").With("achievement"));
            Assert.Single(drones.With("achievement granted SYSAVAN_BASTION_DRONEBUDDY_ACHIEVEMENT"));

            // Four Lemurians are spawned within 2 m of (0,0,30), the point the first Bombard shot
            // is aimed at.
            var bombard = Start.In(Start.Folder(new[] { "QUICK_KILL" }, "Bastion - Stats|Base Damage = 100"), "--loadout", "utility=1", "spawn LemurianBody 2,0,30",
                "spawn LemurianBody -2,0,30", "spawn LemurianBody 0,0,32", "spawn LemurianBody 0,0,28", "tap utility", "wait 0.8", "aim 0,0,30",
                "tap primary", "wait 1", "spawn LemurianBody 2,0,30", "spawn LemurianBody -2,0,30", "spawn LemurianBody 0,0,32",
                "spawn LemurianBody 0,0,28", "spawn LemurianBody 1,0,31", "tap primary", "wait 1");
            // Here the end point is the second wave's first spawn, since "tap primary" comes after
            // the first one. All four of the first wave die to that one shot.
            Assert.Equal(4, bombard.Between("tap primary", "spawn LemurianBody 2,0,30").With("death LemurianBody").Count);
            // A second multi-kill shot does not grant the achievement again.
            Assert.Single(bombard.With("achievement granted SYSAVAN_BASTION_BOMBARDMULTI_ACHIEVEMENT"));
            Assert.Contains(bombard, l => l.Contains("unlocked SYSAVAN_BASTION_BOMBARDMULTI_UNLOCKABLE"));
        }

        [Fact]
        public void ALockedVariantOrSkinFallsBackUntilItsUnlockableIsGranted()
        {
            // One folder is used for all three runs, so the middle run's grants reach the last.
            string game = Start.Folder();
            var locked = Start.In(game, "--loadout", "utility=1", "--skin", "1", "status");
            Assert.Contains(locked, l => l.Contains("loadout: BastionReconToBombard is locked (SYSAVAN_BASTION_QUICK_KILL_UNLOCKABLE)"));
            Assert.Contains(locked, l => l.Contains("loadout: skin 1 is locked (SYSAVAN_BASTION_MASTERY_UNLOCKABLE)"));
            // The locked utility falls back to BastionReconToAssault in the status line.
            Assert.Contains("BastionReconToAssault(1)", locked.With("status ").Single());
            Assert.Contains(locked, l => l.Contains("skin skinBastionDefault"));

            // The output of this run is ignored. Its monsoon kill and ending unlock what the next
            // run needs.
            Start.In(game, "--difficulty", "monsoon", "teleporter start", "hit Lemurian 9999", "gameover MainEnding");
            var chosen = Start.In(game, "--loadout", "utility=1", "--skin", "1", "status");
            Assert.Empty(chosen.With("loadout:"));
            Assert.Contains("BastionReconToBombard(1)", chosen.With("status ").Single());
            Assert.Contains(chosen, l => l.Contains("skin skinBastionVeteran"));
        }
    }
}
