/*
 * Fires each weapon in the example and checks the logged bullets, heals, blasts and forces. Timing
 * comes from the line stamps through Start.Time and Gaps. Start.Folder sets Base Crit to 0, so
 * every logged damage is exact and can be matched as text. The expected numbers follow from the
 * base damage of 14 and attack speed of 1.04 given in the comments.
 */
using System;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>The recon weapons, the secondaries, casings and death.</summary>
    public class WeaponTests
    {
        [Fact]
        public void AssaultRifleFiresOneZeroSpreadBulletPerCycleFor80Percent()
        {
            // About 1.2 s of holding gives the bullets. The status after a pause lets casings be
            // reported.
            var lines = Start.Example("spawn LemurianBody 0,0,30", "aim 0,1,30", "hold primary", "wait 1.2", "release primary", "wait 0.6", "status");
            // The "] " before "bullet " matches logged shots after the stamp's closing bracket,
            // not command echoes.
            var bullets = lines.With("] bullet ");
            // 0.8 x 14 damage; 0.2 s / 1.04 attack speed, on 0.02 s frames.
            Assert.All(bullets, b => Assert.Contains("bullet x1 damage 11.20 proc 1 spread 0-0 falloff None range 256", b));
            // 0.2 / 1.04 ≈ 0.192 s, rounded up to whole 0.02 s frames, hence the window of 0.19 to
            // 0.25.
            Assert.All(bullets.Gaps(), gap => Assert.InRange(gap, 0.19f, 0.25f));
            // 1.2 s at about 0.2 s per shot gives roughly six shots.
            Assert.InRange(bullets.Count, 5, 7);
            // Every bullet must come with one shot sound and one muzzle flash.
            Assert.Equal(bullets.Count, lines.With("sound BAS10_PlayReconShoot").Count);
            Assert.Equal(bullets.Count, lines.With("muzzleflash MuzzleflashBarrage @BastionRobot(Clone)/PrimaryMuzzle").Count);
            Assert.Contains(lines, l => l.Contains("damage 11.20 to LemurianBody(Clone)"));
            Assert.Contains(lines, l => l.Contains("casings matBastionCasingRifle"));
            Assert.Empty(lines.With("crosshair")); // the rifle keeps the body's own crosshair
        }

        [Fact]
        public void MarksmanRifleFiresOneSniperBulletFor350PercentAndCyclesFasterWithAttackSpeed()
        {
            var lines = Start.In(Start.Unlocked(), "--loadout", "primary=1", "hold primary", "wait 3.1", "give BastionGanymede 10", "wait 2.2");
            var before = lines.Between("hold primary", "give BastionGanymede 10").With("] bullet ");
            // 3.5 × 14 = 49.00.
            Assert.All(before, b => Assert.Contains("bullet x1 damage 49.00 proc 1 spread 0-0 falloff None range 1024 type Generic sniper", b));
            Assert.All(before.Gaps(), gap => Assert.InRange(gap, 1.44f, 1.5f)); // 1.5 s / 1.04
            // Gaps are taken within each list, so the gap spanning the item gift is not checked.
            var after = lines.After("give BastionGanymede 10").With("] bullet ");
            Assert.All(after.Gaps(), gap => Assert.InRange(gap, 1.04f, 1.1f)); // 1.5 s / 1.44
            Assert.Contains(lines, l => l.Contains("crosshair SimpleDotCrosshair requested"));
        }

        [Fact]
        public void RiotShotgunFires16PelletsOf60PercentWithBuckshotFalloff()
        {
            var lines = Start.In(Start.Unlocked(), "--loadout", "primary=2", "spawn LemurianBody 0,0,15", "aim 0,1,15", "hold primary", "wait 1.4");
            var shots = lines.With("] bullet ");
            // 0.6 × 14 = 8.40 per pellet, on each of 16 pellets, with half the proc coefficient.
            Assert.All(shots, s => Assert.Contains("bullet x16 damage 8.40 proc 0.5 spread 0-1.6 falloff Buckshot range 64", s));
            Assert.All(shots.Gaps(), gap => Assert.InRange(gap, 0.62f, 0.7f)); // 0.65 s / 1.04
            // At about 14 m the pellets keep 0.25 + 0.75 x (25 - 14) / 18 of their damage.
            float pellet = Start.Number(lines.With("damage ").First(l => l.Contains(" to LemurianBody")), "damage");
            // Traced: 0.25 + 0.75 × 11 / 18 ≈ 0.708, so about 5.95, inside 8.4 × 0.68 to 8.4 ×
            // 0.72. Number reads the text after "damage" up to the next space.
            Assert.InRange(pellet, 8.4f * 0.68f, 8.4f * 0.72f);
            Assert.Contains(lines, l => l.Contains("crosshair Bandit2Crosshair requested"));
        }

        [Fact]
        public void RepairHealsOnItsTicksAndEndsAtReleaseOrAfterSixSeconds()
        {
            var released = Start.Example("hurt 150", "hold secondary", "wait 1", "release secondary", "wait 1");
            // (10 + 10 x level 1 + 5% of 195) per second, in 0.125 s ticks.
            Assert.All(released.With("heal "), h => Assert.Contains("heal 3.72 on BastionRobot(Clone)", h));
            Assert.All(released.With("heal ").Gaps(), gap => Assert.InRange(gap, 0.12f, 0.15f));
            float stop = Start.Time(released.With("sound Stop_emergency_drone_heal_loop").Single());
            // The loop sound must stop within 0.05 s of the release echo. The last heal may land
            // up to one tick, plus slack, after it.
            Assert.InRange(stop - Start.Time(released.With("> release secondary").Single()), 0f, 0.05f);
            Assert.InRange(Start.Time(released.With("heal ").Last()), stop, stop + 0.17f);

            var held = Start.Example("hurt 150", "give BastionGanymede 4", "hold secondary", "wait 7.5");
            // Traced: (20 + 13.75) / 8 ≈ 4.22 per tick once four items raise max health.
            Assert.All(held.With("heal "), h => Assert.Contains("heal 4.22 on", h)); // 5% of 275
            // Held past six seconds, the loop stops about 6 s after the heal sound started.
            Assert.InRange(Start.Time(held.With("sound Stop_emergency_drone_heal_loop").Single()) - Start.Time(held.With("sound BAS10_PlayHeal").Single()), 5.98f, 6.04f);

            // With Harvy Mode on, nothing stops the heal within 7.5 s, and heals continue to the
            // end of the wait.
            var harvy = Start.In(Start.Folder(null, "Bastion|Harvy Mode = true"), "hurt 150", "hold secondary", "wait 7.5");
            Assert.Empty(harvy.With("Stop_emergency_drone_heal_loop"));
            Assert.InRange(Start.Time(harvy.With("heal ").Last()), 7.3f, 7.6f);
        }

        [Fact]
        public void ConcussionChargeSticksDetonatesASecondLaterAndThrowsBas10Away()
        {
            var lines = Start.In(Start.Unlocked(), "--loadout", "secondary=1", "aim 0,0,8", "hold secondary", "wait 0.3", "release secondary", "wait 2.5", "status");
            string thrown = lines.With("projectile BastionGrenadeProjectile").Single();
            // 7 × 14 = 98.00, the same damage the blast deals.
            Assert.Contains("speed 55 damage 98.00", thrown); // 700% of 14
            string blast = lines.With("blast at").Single();
            Assert.Contains("radius 11 damage 98.00", blast);
            // The flight, then the 1 s fuse after sticking to the ground.
            Assert.InRange(Start.Time(blast) - Start.Time(thrown), 1.1f, 1.5f);
            // Away from the grenade and upward, with 8000 x (0.4 + 0.6 x falloff) at the grenade's distance.
            float[] at = Start.Vector(blast, "blast at"), force = Start.Vector(lines.With("force ").Single(), "force");
            // Distance from the blast to (0,1,0), BAS-10's core height at the origin.
            float distance = (float)Math.Sqrt(at[0] * at[0] + (1f - at[1]) * (1f - at[1]) + at[2] * at[2]);
            float magnitude = (float)Math.Sqrt(force.Sum(f => f * f));
            // Falloff is taken as 1 − distance / 12, with a tolerance of ±5.
            Assert.InRange(magnitude, 8000f * (0.4f + 0.6f * (1f - distance / 12f)) - 5f, 8000f * (0.4f + 0.6f * (1f - distance / 12f)) + 5f);
            // Positive y and negative z mean upward and back, away from a grenade thrown toward
            // +z.
            Assert.True(force[1] > 0 && force[2] < 0);
            // The push carries BAS-10 more than 10 m back along z.
            Assert.True(Start.Vector(lines.With("status ").Single(), " at ")[2] < -10f);
        }

        [Fact]
        public void KnockbackFollowsTheSettingAndStopsPastItsRadius()
        {
            // This profile holds LASTRESORT, which lets secondary 1 be chosen.
            var strong = Start.In(Start.Folder(new[] { "LASTRESORT" }, "Bastion - Balance|Concussion Charge Knockback = 16000"),
                "--loadout", "secondary=1", "aim 0,0,8", "hold secondary", "wait 0.3", "release secondary", "wait 2.5");
            float[] force = Start.Vector(strong.With("force ").Single(), "force");
            // 5926 = 8000 × (0.4 + 0.6 × falloff) puts the falloff near 0.57. Doubling the setting
            // gives about 11852.
            Assert.InRange((float)Math.Sqrt(force.Sum(f => f * f)), 11000f, 12500f); // twice the default's 5926 at this distance

            var far = Start.In(Start.Unlocked(), "--loadout", "secondary=1", "aim 0,5,40", "hold secondary", "wait 0.3", "release secondary", "wait 2.5");
            Assert.Single(far.With("blast at"));
            // The blast still happens; only the force is missing.
            Assert.Empty(far.With("force ")); // landed beyond the 12 m knock radius
        }

        [Fact]
        public void EachWeaponThrowsItsCasingsAndTheSettingsSilenceThem()
        {
            var rifle = Start.Example("hold primary", "wait 1", "status");
            Assert.NotEmpty(rifle.With("casings matBastionCasingRifle"));
            Assert.NotEmpty(rifle.With("sound Play_bandit2_m1_reload_bullet @BastionCasing"));

            // Casing Sounds is off. The profile unlocks primary 2, the shotgun, and the stance
            // tapped in with utility.
            var quiet = Start.In(Start.Folder(new[] { "BOMBARDMULTI", "CONSERVATION" }, "Bastion - Effects|Casing Sounds = false"),
                "--loadout", "primary=2", "hold primary", "wait 0.7", "status", "release primary", "tap utility", "wait 1", "hold primary", "wait 1", "status");
            Assert.NotEmpty(quiet.Between("wait 0.7", "release primary").With("casings matBastionCasingShotgun"));
            // The first "wait 1" comes after "tap utility", so these casings come from the new
            // stance's primary.
            Assert.NotEmpty(quiet.After("wait 1").With("casings matBastionCasingMinigun"));
            // "@BastionCasing" matches sounds played at a casing object, and none may appear.
            Assert.Empty(quiet.With("@BastionCasing"));
        }

        [Fact]
        public void DeathExplodesAndHidesTheModel()
        {
            // 500 damage exceeds the 195 max health from the repair test.
            var lines = Start.Example("hurt 500", "wait 0.5", "status");
            Assert.Contains(lines, l => l.Contains("death BastionRobot(Clone)"));
            // Both effects appear at the moved core, (0,1,0).
            Assert.Contains(lines, l => l.Contains("effect BastionExplosion at (0.00,1.00,0.00) scale 2.5"));
            Assert.Contains(lines, l => l.Contains("effect Hitspark1 at (0.00,1.00,0.00) scale 3"));
            // status reports none of the four counted renderers visible.
            Assert.Contains(lines, l => l.Contains("visible 0/4"));
        }
    }
}
