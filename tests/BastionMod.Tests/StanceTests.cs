/*
 * Checks the deployed stances in two ways. Scripted runs match log lines for buffs, skills, shots,
 * shells and sounds. Direct calls on BastionController test the bombard arc, the banked special
 * cooldown and the minigun's spin and heat. The scripted tests move between stances with tap
 * utility and tap special, and read the skill names in the status lines to tell which stance is
 * active.
 */
using System.Linq;
using BastionMod.Survivors.Bastion.Components;
using RoR2.Skills;
using StandIn;
using UnityEngine;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>The deployed stances and the deployed hit sound.</summary>
    public class StanceTests
    {
        [Fact]
        public void AssaultRootsSpinsUpHeatsAndIgnitesThenReconfigures()
        {
            // Setting the ignite chance to 100 keeps the IgniteOnHit checks from depending on
            // chance.
            var lines = Start.In(Start.Folder(null, "Bastion - Balance|Overheat Ignite Chance = 100"),
                "spawn LemurianBody 0,0,60", "tap utility", "wait 0.8", "move 1,0", "wait 0.5", "status", "move 0,0",
                "aim 0,1,60", "hold primary", "wait 9", "status", "release primary", "wait 2", "hold primary", "wait 0.5",
                "release primary", "tap special", "wait 0.8", "status", "tap utility", "wait 0.8", "tap utility", "wait 0.6", "status");
            Assert.Contains(lines, l => l.Contains("buff +BastionTurretRoot on BastionRobot(Clone)"));
            // Rooted: 20 bonus armor, no walking.
            Assert.Contains(lines.After("wait 0.5"), l => l.Contains("armor 30.0 damage 14.00 attackSpeed 1.04 moveSpeed 0.00") && l.Contains("at (0.00,0.00,0.00)"));
            var shots = lines.Between("hold primary", "release primary").With("] bullet ");
            // 87.5% of 14, raised by attack speed 1.04; the cycle shortens from 0.2 s to its full spin in about 2 s.
            Assert.All(shots, s => Assert.Contains("bullet x1 damage 12.74", s));
            float[] gaps = shots.Gaps();
            // Sums the gaps that are still more than 0.01 s longer than the final gap, which gives
            // the time taken to reach full spin.
            float fullSpinAt = gaps.TakeWhile(g => g > gaps.Last() + 0.01f).Sum();
            Assert.True(gaps.First() >= 0.22f && gaps.Last() <= 0.09f && fullSpinAt >= 1.8f && fullSpinAt <= 2.4f, string.Join(" ", gaps));
            // The barrel heats up to the threshold; from there bullets ignite.
            Assert.True(Start.Number(lines.After("wait 9").With("status ").First(), "barrel glow") > 0.95f);
            Assert.Contains(shots, s => s.Contains("type IgniteOnHit"));
            // Heat starts at zero, so the first ten shots must not ignite.
            Assert.DoesNotContain(shots.Take(10), s => s.Contains("type IgniteOnHit"));
            // The spin winds down once firing stops.
            var again = lines.Between("wait 2", "release primary").With("] bullet ");
            // A first gap of 0.22 s or more shows that the spin decayed during the two-second
            // pause.
            Assert.True(again.Gaps().First() >= 0.22f);
            // Special goes on to artillery, whose utility comes back to assault; the utility then returns to recon.
            Assert.Contains("skills BastionArtilleryPrimary(3)/BastionHealSelf(1)/BastionArtilleryToAssault(1)/BastionArtilleryToRecon(1)", lines.After("tap special").With("status ").First());
            // The root buff must be removed exactly once over the rest of the run.
            Assert.Single(lines.After("tap special").With("buff -BastionTurretRoot"));
            Assert.Contains("skills BastionReconPrimary(1)", lines.With("status ").Last());
        }

        [Fact]
        public void BombardShellsStayWithin45DegreesOfTheDeployFacingAndGoToArtilleryAndBack()
        {
            // utility=1 picks the second utility, BastionReconToBombard.
            var lines = Start.In(Start.Unlocked(), "--loadout", "utility=1", "tap utility", "wait 0.8", "aim 30,0,5", "wait 0.1", "status",
                "tap primary", "wait 0.8", "aim -3,0,20", "tap primary", "wait 0.8", "tap special", "wait 0.8", "status", "tap utility", "wait 0.8",
                "status", "tap special", "wait 0.8", "status", "tap utility", "wait 0.5", "status");
            var shells = lines.With("projectile bombardShell");
            // Aimed 80 degrees right of the facing: clamped to 45. Inside the arc: toward the aim.
            float[] clamped = Start.Vector(shells[0], "dir"), free = Start.Vector(shells[1], "dir");
            // The aim (30,0,5) is atan2(30,5) ≈ 80.5° right of forward, so the shell must come out
            // at 45°.
            Assert.InRange(System.MathF.Atan2(clamped[0], clamped[2]) * Mathf.Rad2Deg, 44.5f, 45.5f);
            // The aim (-3,0,20) is about -8.5°, inside the arc, so the shell keeps that direction.
            Assert.InRange(System.MathF.Atan2(free[0], free[2]) * Mathf.Rad2Deg, -10f, -7f);
            Assert.Contains("damage 45.50", shells[0]); // 325% of 14
            Assert.Contains(lines, l => l.Contains("line BombardTrajectoryLine"));
            var statuses = lines.With("status ");
            Assert.Contains("skills BastionArtilleryPrimary(3)/BastionHealSelf(1)/BastionArtilleryToBombard(1)/BastionArtilleryToRecon(1)", statuses[1]);
            Assert.Contains("skills BastionBombardPrimary(1)/BastionHealSelf(1)/BastionBombardToRecon(1)/BastionBombardToArtillery(1)", statuses[2]);
            // Entering artillery again in form waits for the special banked when it was first entered.
            Assert.Contains("skills BastionBombardPrimary(1)", statuses[3]);
            // The final utility returns him to recon, with the unrooted 10 armor and the full 8.4
            // speed.
            Assert.Contains("armor 10.0 damage 14.00 attackSpeed 1.04 moveSpeed 8.40", statuses[4]);
            Assert.Contains("skills BastionReconPrimary(1)/BastionHealSelf(1)/BastionReconToBombard(1)", statuses[4]);
        }

        [Fact]
        public void ArtilleryDropsThreeShellsOnTheMarkerThenGoesBack()
        {
            var lines = Start.Example("spawn LemurianBody 0,0,10", "tap special", "wait 0.8", "aim 0,0.5,10", "wait 0.1", "status", "hold primary", "wait 3.5", "status",
                "release primary", "tap utility", "wait 0.8", "status", "tap special", "wait 0.6", "status", "tap special", "wait 0.8", "status");
            float[] marker = Start.Vector(lines.With("marker at").First(), "marker at");
            Assert.Contains("scale 5.2", lines.With("marker at").First()); // the artillery shell's blast radius
            var shells = lines.With("projectile artilleryShell");
            // Three shells fall during 3.5 s of holding, after which the second status shows no
            // artillery charges left.
            Assert.Equal(3, shells.Count);
            Assert.All(shells, s => Assert.Contains("dir (0.00,-1.00,0.00) speed 500 damage 140.00", s)); // 1000% of 14, from above
            Assert.All(shells, s => Assert.True(Start.Vector(s, "from")[1] > 100f, s)); // aimed at an enemy, still from the sky
            // Every blast must land within half a metre of the marker along z.
            Assert.All(lines.With("blast at"), b => Assert.InRange(Start.Vector(b, "blast at")[2], marker[2] - 0.5f, marker[2] + 0.5f));
            var statuses = lines.With("status ");
            Assert.Contains("BastionArtilleryPrimary(0)", statuses[1]);
            // The utility from artillery goes to assault.
            Assert.Contains("skills BastionAssaultPrimary(1)/BastionHealSelf(1)/BastionAssaultToRecon(1)/BastionAssaultToArtillery(1)", statuses[2]);
            // The special used to enter artillery is still recharging, so the assault cannot go back yet.
            Assert.Contains("skills BastionAssaultPrimary(1)", statuses[3]);
        }

        [Fact]
        public void DeployDropsACapsuleWhoseFourDronesDecayAndBlast()
        {
            // special=1 picks the second special, BastionReconToDroneArtillery.
            var lines = Start.In(Start.Unlocked(), "--loadout", "special=1", "spawn LemurianBody 0,0,18", "tap special", "wait 0.8", "aim 0,0,10", "tap primary", "wait 2", "status", "framesteps 3", "wait 21");
            Assert.Single(lines.With("projectile droneShell"));
            var drones = lines.With("spawn BastionGunnerDrone(Clone)");
            Assert.Equal(4, drones.Count);
            float[] impact = Start.Vector(lines.With("blast at").First(), "blast at");
            Assert.All(drones, d =>
            {
                float[] p = Start.Vector(d, " at ");
                // The distance is measured in the ground plane only (x and z), and each drone must
                // stand 2.9 to 3.1 from the first blast.
                Assert.InRange(Mathf.Sqrt((p[0] - impact[0]) * (p[0] - impact[0]) + (p[2] - impact[2]) * (p[2] - impact[2])), 2.9f, 3.1f);
            });
            // There must be four +20 HealthDecay lines, one for each drone.
            Assert.Equal(4, lines.With("item +20 HealthDecay").Count);
            Assert.Contains("skills BastionReconPrimary(1)", lines.With("status ").Single());
            Assert.Contains(lines, l => l.Contains("buff -BastionTurretRoot on BastionRobot(Clone)"));
            // 20 s later they decay, and each dying drone blasts once, even in slow frames of three fixed steps.
            Assert.Equal(4, lines.With("death BastionGunnerDrone(Clone)").Count);
            // Each of the four drone blasts is expected to be a radius 2, 4-damage crit.
            Assert.Equal(4, lines.With("radius 2 damage 4.00 crit by BastionGunnerDrone(Clone)").Count);
            Assert.Contains(lines, l => l.Contains("damage 8.00 to LemurianBody(Clone) (crit)")); // a crit deals double
        }

        [Fact]
        public void HitsWhileRootedRingOffTheArmourAtMostEveryThirdOfASecond()
        {
            // A hit before he deploys must make no sound. After he deploys, two hits at the same
            // moment give one ring, and the hit 0.4 s later, past a third of a second, gives the
            // second ring, so there are two in all.
            var lines = Start.Example("hurt 5", "tap utility", "wait 0.8", "hurt 5", "hurt 5", "wait 0.4", "hurt 5");
            Assert.Empty(lines.Between("hurt 5", "tap utility").With("repulsionArmor"));
            Assert.Equal(2, lines.With("sound Play_item_proc_repulsionArmor @BastionRobot(Clone)").Count);

            var off = Start.In(Start.Folder(null, "Bastion - Effects|Deployed Hit Sound = false"), "tap utility", "wait 0.8", "hurt 5");
            // With the setting turned off, a hit while rooted gives no ring.
            Assert.Empty(off.With("repulsionArmor"));
        }

        [Fact]
        public void BombardArcClampsYawOnlyAndKeepsPitch()
        {
            Vector3 facing = Vector3.forward;
            Vector3 inside = new Vector3(0.3f, -0.2f, 1f).normalized;
            // The inside vector is about atan2(0.3,1) ≈ 17° right of the facing, within ±45°, so
            // it comes back unchanged.
            Assert.Equal(inside, BastionController.ClampToBombardArc(inside, facing));
            // A 60° yaw of a vector whose y is -0.5: the yaw drops to 45° and y stays at -0.5, so
            // only the horizontal direction changes.
            Vector3 wide = Quaternion.AngleAxis(60f, Vector3.up) * new Vector3(0f, -0.5f, 0.866f);
            Vector3 clamped = BastionController.ClampToBombardArc(wide, facing);
            Assert.InRange(Vector3.SignedAngle(facing, new Vector3(clamped.x, 0f, clamped.z), Vector3.up), 44.9f, 45.1f);
            Assert.InRange(clamped.y, -0.501f, -0.499f);
            // Straight left is -90°, which is clamped to -45°.
            Vector3 left = BastionController.ClampToBombardArc(new Vector3(-1f, 0f, 0f), facing);
            Assert.InRange(Vector3.SignedAngle(facing, left, Vector3.up), -45.1f, -44.9f);
            // Straight down has no horizontal part to clamp and comes back as it was.
            Assert.Equal(Vector3.down, BastionController.ClampToBombardArc(Vector3.down, facing));
        }

        [Fact]
        public void StoredSpecialCooldownCountsDownFromTheBankAndEntryRestartsIt()
        {
            var controller = new BastionController { SpecialStorage = ScriptableObject.CreateInstance<SkillDef>() };
            controller.SpecialStorage.baseRechargeInterval = 12f;
            Assert.Equal(0f, controller.GetStoredSpecialCooldownRemaining()); // nothing banked
            controller.StanceSkillsStored = true;
            controller.SpecialStockStored = 1;
            Assert.Equal(0f, controller.GetStoredSpecialCooldownRemaining()); // a charge still in stock
            controller.SpecialStockStored = 0;
            // A 4 s stopwatch is captured now, then 2 s of run time pass: 12 - 4 - 2 = 6 s
            // remaining.
            controller.SpecialStopwatchStored = 4f;
            controller.SkillsCapturedAt = Time.fixedTime;
            Host.Run(2f);
            Assert.InRange(controller.GetStoredSpecialCooldownRemaining(), 5.99f, 6.01f);
            // Entering artillery in form restarts the count at the full 12 s.
            controller.NotifyInFormArtilleryEntry();
            Assert.InRange(controller.GetStoredSpecialCooldownRemaining(), 11.99f, 12.01f);
            // 13 s later the count would be -1, but it is expected at 0, not negative.
            Host.Run(13f);
            Assert.Equal(0f, controller.GetStoredSpecialCooldownRemaining());
        }

        [Fact]
        public void MinigunSpinAndHeatAreCapped()
        {
            var controller = new BastionController();
            // 19 × 0.1 = 1.9 s of firing gives a spin of 0.95.
            for (int i = 0; i < 19; i++) controller.NotifyMinigunFired(0.1f);
            Assert.InRange(controller.MinigunSpin, 0.949f, 0.951f);
            // A further 0.4 s would push the spin past 1 at that rate, and it is expected to be
            // capped at exactly 1.
            controller.NotifyMinigunFired(0.4f);
            Assert.Equal(1f, controller.MinigunSpin);
            // Heat of 0.9 stays below overheating. Adding 0.5 would make 1.4, which is capped at 1
            // and counts as overheated.
            controller.AddHeat(0.9f);
            Assert.False(controller.Overheated);
            controller.AddHeat(0.5f);
            Assert.Equal(1f, controller.Heat);
            Assert.True(controller.Overheated);
        }
    }
}
