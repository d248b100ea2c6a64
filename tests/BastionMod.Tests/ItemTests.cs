/*
 * Runs scripted sessions and checks their log lines for the emotes, the CapsLock red lights, the
 * Jade Thrinch item (BastionGanymede) with its bird, and the wild bird on stages. It also has one
 * direct test of BastionEmoteClip frame sampling. The scripts are command strings. The assertions
 * pick lines by their text and compare the counts, times and vectors parsed from them.
 */
using System.Linq;
using BastionMod.Survivors.Bastion;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>Emotes, red lights, the Jade Thrinch and its bird, and the wild bird.</summary>
    public class ItemTests
    {
        [Fact]
        public void EmotesPlayWithTheirSoundsAndCameraUntilMovingAndNeverWhileRootedOrAirborne()
        {
            // Alpha2 starts Robot Dance and Alpha3 Bird Moment, which becomes Slump once the item
            // is removed. The emotes are broken in turn by moving, a skill tap, rooting with the
            // utility and jumping.
            var lines = Start.Example("key Alpha1", "wait 0.5", "status", "move 1,0", "wait 0.1", "move 0,0", "key Alpha2", "wait 1.1", "tap primary",
                "wait 0.2", "key Alpha3", "wait 2", "status", "move 1,0", "wait 0.1", "move 0,0", "wait 2", "status", "give BastionGanymede -1", "key Alpha3", "wait 3",
                "move 1,0", "wait 0.1", "move 0,0", "tap utility", "wait 0.8", "key Alpha1", "wait 0.2", "tap utility", "wait 0.5", "jump", "key Alpha1", "wait 0.5");
            // Between the first emote key and the first move there must be exactly one end sound
            // and one camera override, and the move must then remove the override.
            Assert.Single(lines.Between("key Alpha1", "move 1,0").With("sound Play_MULT_shift_end"));
            Assert.Single(lines.Between("key Alpha1", "move 1,0").With("camera override on BastionRobot(Clone): (0.00,0.50,-11.00) over 0.6s"));
            Assert.Single(lines.Between("move 1,0", "move 0,0").With("camera override removed"));
            // The clips load and pose the model: Rest folds the head; Bird Moment perches the bird at his feet until it ends.
            Assert.Empty(lines.With("failed to load"));
            Assert.Contains("head scale (1.00,0.50,1.00)", lines.With("model wears").First());
            var birds = lines.With("bird at");
            // The second status is taken while Bird Moment plays, so the second bird position must
            // equal his body's; the third, after it ends, must be more than 3 up.
            Assert.Equal(Start.Vector(lines.With("status ")[1], " at "), Start.Vector(birds[1], "bird at"));
            Assert.True(Start.Vector(birds[2], "bird at")[1] > 3f, birds[2]);
            // Robot Dance steps on a 0.5 s beat; a skill ends it.
            var steps = lines.Between("key Alpha2", "tap primary").With("sound Play_engi_R_walkingTurret_step");
            // The 1.1 s wait holds three steps about 0.5 s apart.
            Assert.Equal(3, steps.Count);
            Assert.All(steps.Gaps(), gap => Assert.InRange(gap, 0.48f, 0.52f));
            Assert.Single(lines.Between("tap primary", "key Alpha3").With("camera override removed"));
            // Bird Moment with the Thrinch; Slump without it, sighing 2.42 s in.
            Assert.Single(lines.Between("key Alpha3", "move 1,0").With("sound Play_MULT_R_toSnipe"));
            // Giving -1 removes the Thrinch, so the next Alpha3 plays Slump instead of Bird
            // Moment.
            var slump = lines.Between("give BastionGanymede -1", "tap utility");
            // The time is measured from the toSnipe sound to the shift_end sound, allowing 0.04 s
            // either way around 2.42.
            Assert.InRange(Start.Time(slump.With("sound Play_MULT_shift_end").Single()) - Start.Time(slump.With("sound Play_MULT_R_toSnipe").Single()), 2.38f, 2.46f);
            // After the utility roots him, Alpha1 must not take over the camera, and it must not
            // do so after the jump either.
            Assert.Empty(lines.Between("wait 0.8", "tap utility").With("camera override on"));
            Assert.Empty(lines.After("jump").With("camera override on"));
        }

        [Fact]
        public void CapsLockTogglesTheRedLights()
        {
            // Two toggles: the buff goes on and then off, and the light colour in each status
            // follows it.
            var lines = Start.Example("key CapsLock", "wait 0.1", "status", "key CapsLock", "wait 0.1", "status");
            Assert.Contains(lines, l => l.Contains("buff +BastionRedLights on BastionRobot(Clone)"));
            Assert.Contains(lines, l => l.Contains("buff -BastionRedLights on BastionRobot(Clone)"));
            var statuses = lines.With("status ");
            Assert.Contains("lights RGBA(1.000, 0.070, 0.040, 1.000)", statuses[0]);
            Assert.Contains("lights RGBA(0.300, 0.900, 0.500, 1.000)", statuses[1]);
        }

        [Fact]
        public void Bas10StartsWithOneThrinchPerRunAndEachStackRaisesHisStats()
        {
            // He starts with one Thrinch and is given two, so he has three stacks. The stage
            // change must not grant the starting one again, while he spawns once on each stage.
            var lines = Start.Example("give BastionGanymede 2", "status", "stage blackbeach", "status");
            Assert.Single(lines.With("item +1 BastionGanymede for PlayerMaster(Clone)"));
            // 3 stacks: +3 regen, +15 armor, +6 damage, +60 health, +1.2 speed, +0.12 attack speed.
            Assert.All(lines.With("status "), s => Assert.Contains("hp 235.0/235.0 armor 20.0 damage 18.00 attackSpeed 1.12 moveSpeed 9.20 regen 4.50", s));
            Assert.Equal(2, lines.With("spawn BastionRobot(Clone)").Count);
        }

        [Fact]
        public void TheBirdFollowsAndSweepsToTheNearestInteractableOrHoldsAPlate()
        {
            var lines = Start.Example("place chest 0,0,25", "move 1,0", "wait 1", "move 0,0", "wait 0.5", "status", "wait 29", "wait 4", "give BastionGanymede 2", "wait 30");
            float[] body = Start.Vector(lines.With("status ").Single(), " at "), bird = Start.Vector(lines.With("bird at").Single(), "bird at");
            // The only status is taken while the bird follows him: it must be 0.5 to 2.5 off to
            // the side and 2.5 to 5 above.
            Assert.InRange(bird[0] - body[0], 0.5f, 2.5f);
            Assert.InRange(bird[1] - body[1], 2.5f, 5f);
            var pings = lines.With("ping Chest1(Clone)");
            // Once its first 10 characters are dropped, the line after the first ping must be the
            // bird's own chat, and the generic "has found:" message must never appear.
            Assert.Equal("chat: <color=#85e0a3>Jade Thrinch</color> found CHEST1_NAME!", lines[lines.IndexOf(pings[0]) + 1].Substring(10));
            Assert.DoesNotContain(lines, l => l.Contains("has found:"));
            // 30 s after the bird appeared (plus the flight there); then 30 s / 3 stacks after its return.
            Assert.InRange(Start.Time(pings[0]), 31f, 33f);
            Assert.Equal(2, pings.Count);
            // With three stacks the wait is 30 / 3 = 10 s, so a gap of 12 to 18 s between pings
            // leaves room for the flights.
            Assert.InRange(Start.Time(pings[1]) - Start.Time(pings[0]), 12f, 18f);

            // A plate at 40 wins over the chests at 10 and 50, and the bird holds it down for 10
            // s.
            var plate = Start.Example("place chest 0,0,10", "place plate 0,0,40", "place chest 0,0,50", "wait 45");
            Assert.Single(plate.With("ping PressurePlate(Clone)"));
            Assert.Empty(plate.With("ping Chest1"));
            float pressed = Start.Time(plate.With("pressure plate PressurePlate(Clone) pressed").Single());
            Assert.InRange(Start.Time(plate.With("pressure plate PressurePlate(Clone) released").Single()) - pressed, 9.9f, 10.1f);
        }

        [Fact]
        public void TheWildBirdGivesTheThrinchOrASeedOrAFeather()
        {
            // Another survivor on blackbeach gets the Thrinch from the first interaction, and the
            // bird is then gone.
            var commando = Start.Example("--body", "CommandoBody", "--stage", "blackbeach", "interact WildJadeThrinch", "wait 0.1", "interact WildJadeThrinch");
            Assert.Contains(commando, l => l.Contains("WildThrinch spawned at (22.68, 18.85, 30.21)")); // perched on the stage's conifer
            Assert.Contains(commando, l => l.Contains("item +1 BastionGanymede for PlayerMaster(Clone) (1)"));
            Assert.Contains(commando, l => l.Contains("nothing to interact with named WildJadeThrinch"));

            // The default body on blackbeach2 gets a seed droplet thrown straight up at 12. Asking
            // again is refused, and 2.5 s later the bird has left.
            var seed = Start.Example("--stage", "blackbeach2", "interact WildJadeThrinch", "wait 1", "interact WildJadeThrinch", "wait 2.5", "interact WildJadeThrinch");
            Assert.Contains(seed, l => l.Contains("droplet EquipmentIndex.HealAndRevive at (22.68,18.85,30.21) velocity (0.00,12.00,0.00)"));
            Assert.Contains(seed, l => l.Contains("chat: The friendly bird offers you a strange seed."));
            Assert.Contains(seed, l => l.Contains("interact WildJadeThrinch(Clone) by BastionRobot(Clone): refused"));
            Assert.Contains(seed.After("wait 2.5"), l => l.Contains("nothing to interact with named WildJadeThrinch"));

            // With --no-dlc2 the bird gives a Feather instead.
            var feather = Start.Example("--no-dlc2", "--stage", "blackbeach", "interact WildJadeThrinch");
            Assert.Contains(feather, l => l.Contains("item +1 Feather for PlayerMaster(Clone) (1)"));
            Assert.Contains(feather, l => l.Contains("chat: The friendly bird offers you a feather."));

            // Without a stage argument, no wild bird is expected to spawn.
            Assert.Empty(Start.Example("interact WildJadeThrinch").With("WildThrinch spawned"));
        }

        [Fact]
        public void EmoteClipsPlayTheirIntroOnceThenLoop()
        {
            // Frames 0 to 9 are the intro and frames 10 to 29 are the loop.
            var clip = new BastionEmoteClip { fps = 30f, introFrames = 10, loopFrames = 20 };
            // 0.31 s × 30 = 9.3 frames, so frame 9 blends into frame 10 with t ≈ 0.3.
            clip.Sample(0.31f, out int a, out int b, out float t);
            Assert.Equal((9, 10), (a, b)); // the last intro frame blends into the first loop frame
            Assert.InRange(t, 0.29f, 0.31f);
            // 1 s is frame 30, the loop's start after one full pass (10 + 20), so the frames are
            // 10 and 11.
            clip.Sample(1f, out a, out b, out t);
            Assert.Equal((10, 11), (a, b));
            // 29.5 frames gives loop frame 29 blending into frame 10 with t = 0.5.
            clip.Sample(29.5f / 30f, out a, out b, out t);
            Assert.Equal((29, 10), (a, b)); // the last loop frame blends back into the first loop frame
            Assert.InRange(t, 0.49f, 0.51f);
            // A negative time is expected to clamp to the first frame with t = 0.
            clip.Sample(-1f, out a, out b, out t);
            Assert.Equal((0, 1, 0f), (a, b, t));
        }
    }
}
