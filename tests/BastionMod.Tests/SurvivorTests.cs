/*
 * Checks how the game sees BAS-10 by running the example through Start and matching its printed
 * lines. The tests cover which skill variant fills each slot, what each skin puts on the bird and
 * the model, which crosshairs are requested and released, where the hurtbox and core end up, what
 * the character-select preview shows, and which item displays are placed or blanked. Each test
 * builds its own game folder with Start.Folder or Start.Unlocked, so no profile or setting is
 * shared between tests. Most checks are substring matches, so extra text around the expected
 * phrase does not fail them.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BastionMod.Tests
{
    /// <summary>The chosen variant in each slot, and BAS-10 as the game sees a survivor.</summary>
    public class SurvivorTests
    {
        /// <summary>
        /// Variant 1 is accepted in all four slots only because Start.Unlocked grants every
        /// unlockable. The trailing space in "status " keeps the command's own echo, which ends in
        /// "&gt; status", out of the match. Single also fails if status printed more than once.
        /// </summary>
        [Fact]
        public void TheChosenVariantFillsEachSlot()
        {
            var lines = Start.In(Start.Unlocked(), "--loadout", "primary=1,secondary=1,utility=1,special=1", "status");
            Assert.Contains("skills BastionSniperPrimary(1)/BastionGrenade(1)/BastionReconToBombard(1)/BastionReconToDroneArtillery(1)", lines.With("status ").Single());
        }

        [Fact]
        public void SkinsAreLockedUnlessUnlockAllSkinsAndEachWearsItsEffects()
        {
            // Unlock All Skins is on, but the profile is empty, so skins 4 to 6 load here while
            // the fresh folder at the end still refuses skin 4.
            string game = Start.Folder(null, "Bastion|Unlock All Skins = true");
            // Every Run call starts a new process on the same folder, with a short wait before the
            // first status.
            List<string> Run(int skin, params string[] more) => Start.In(game, new[] { "--skin", skin.ToString(), "wait 0.1", "status" }.Concat(more).ToArray());
            string Bird(int skin) => Run(skin).With("bird at").Single();
            // Skins 0, 1 and 2 differ only in the bird's material, under the same ganamede(Clone)
            // parent.
            Assert.EndsWith("in matGanymede under ganamede(Clone)", Bird(0));
            Assert.EndsWith("in matGanymedeGanymede under ganamede(Clone)", Bird(1));
            Assert.EndsWith("in matGanymedeGold under ganamede(Clone)", Bird(2));
            // Roost: the wire mesh and kit parts, the stowed one hidden while Rest folds the head; the baby vulture bird.
            var roost = Run(4, "key Alpha1", "wait 0.5", "status");
            Assert.EndsWith("wearing meshGanymede.purge.Wire,PurgePart in matGanymedeVulture under ganamede(Clone)", roost.With("bird at").First());
            // The first "model wears" line comes from the status before "key Alpha1" and the last
            // from the one after it. In the second, PurgeStowedPart is gone and the head is scaled
            // to half height.
            Assert.Contains("model wears meshBastion.purge.Wire,PurgePart,PurgeStowedPart head", roost.With("model wears").First());
            Assert.Contains("model wears meshBastion.purge.Wire,PurgePart head scale (1.00,0.50,1.00)", roost.With("model wears").Last());
            // Skin 5 keeps the default bird material but swaps the model's head mesh.
            var meridian = Run(5);
            Assert.EndsWith("in matGanymede under ganamede(Clone)", meridian.With("bird at").Single());
            Assert.Contains("model wears meshBastion.meridian.Wire head", meridian.With("model wears").Single());

            var hollow = Start.In(game, "--skin", "6", "hold primary", "wait 1", "status");
            Assert.Contains(hollow, l => l.Contains("skin skinBastionHollow on mdlBastion"));
            Assert.Contains(hollow, l => l.Contains("model wears meshBastion.hollowfloat.Wire head"));
            // Even with the primary held for a second, skin 6 logs no casings.
            Assert.Empty(hollow.With("casings"));

            // Overheated, the Mk. II barrel glows white; the default keeps its own colour.
            string Barrel(int skin) => Start.In(game, "--skin", skin.ToString(), "tap utility", "wait 0.8", "hold primary", "wait 9", "status").With("status ").Single();
            Assert.Contains("barrel glow 0.98 RGBA(1.000, 1.000, 1.000, 1.000)", Barrel(5));
            Assert.Contains("barrel glow 0.98 RGBA(0.800, 0.500, 0.200, 1.000)", Barrel(0));

            // Start.Example uses a fresh folder without the skin setting, so skin 4 is refused,
            // the unlockable it needs is named, and the default skin is worn instead.
            var locked = Start.Example("--skin", "4", "status");
            Assert.Contains(locked, l => l.Contains("loadout: skin 4 is locked (SYSAVAN_BASTION_PURGE_UNLOCKABLE)"));
            Assert.Contains(locked, l => l.Contains("skin skinBastionDefault on mdlBastion"));
        }

        [Fact]
        public void EachPrimaryRequestsItsCrosshairAndReleasesItWhenItChanges()
        {
            var lines = Start.In(Start.Unlocked(), "--loadout", "utility=1", "tap utility", "wait 0.8", "tap special", "wait 0.8", "tap special", "wait 0.8");
            // Substring(10) drops the bracketed time stamp that Start.Time reads, so only the
            // order of events is compared.
            var crosshairs = lines.With("crosshair ").Select(l => l.Substring(10)).ToArray();
            // Equal checks order and count. Each crosshair must be released before the next is
            // requested, and the third stance requests none.
            Assert.Equal(new[]
            {
                "crosshair ToolbotGrenadeLauncherCrosshair requested for BastionRobot(Clone)",
                "crosshair ToolbotGrenadeLauncherCrosshair released for BastionRobot(Clone)",
                "crosshair WideBracketCrosshair requested for BastionRobot(Clone)",
                "crosshair WideBracketCrosshair released for BastionRobot(Clone)",
            }, crosshairs);
        }

        [Fact]
        public void TheHurtboxAndCoreMoveToTheVisibleModelsMiddleLoggedOnce()
        {
            // Single proves the bounds and core lines are logged once, even across a stage change
            // followed by status.
            var lines = Start.Example("stage blackbeach", "status");
            Assert.Single(lines.With("[BAS10_HITBOX] visibleMesh worldBounds c=(0.000,1.000,-0.300) size=(3.000,3.200,3.500)"));
            Assert.Single(lines.With("[BAS10_HITBOX] corePosition BEFORE (null->transform.position) -> AFTER (0.000,1.000,0.000)"));
            Assert.Single(lines.With("deathState=BastionMod.Survivors.Bastion.Components.BastionDeath"));
            // The second body's core is moved too: its effects rise from the middle of the model.
            var death = Start.Example("stage blackbeach", "hurt 500");
            // Searching only after "hurt 500" ties the explosion to the death. It appears at the
            // core's moved position.
            Assert.Contains(death.After("hurt 500"), l => l.Contains("effect BastionExplosion at (0.00,1.00,0.00)"));
        }

        [Fact]
        public void ThePreviewPulsesAndSetsTheStancesFromTheChosenVariants()
        {
            // A fully unlocked profile lets utility 1, special 1 and skin 4 all reach the preview.
            var lines = Start.In(Start.Unlocked(), "--select", "--loadout", "utility=1,special=1", "--skin", "4");
            Assert.Contains(lines, l => l.Contains("sound BAS10_Transform @BastionDisplay(Clone)"));
            Assert.Contains(lines, l => l.Contains("sound BAS10_ShotgunReady @BastionDisplay(Clone)"));
            // pulse holds every "preview lights" line. The last one must be the base colour, so
            // the pulse ends at rest.
            var pulse = lines.With("preview lights");
            // Traced: 0.3, 0.9, 0.5 and 1 each times 3.261 give this peak on every channel, alpha
            // included.
            Assert.Contains(pulse, l => l.Contains("RGBA(0.978, 2.935, 1.631, 3.261)")); // up to 3.5x the base glow
            Assert.EndsWith("RGBA(0.300, 0.900, 0.500, 1.000)", pulse.Last());
            // Utility 1 and special 1 switch both stances' skill sets: Bombard for the turret and
            // ArtilleryDrone for the artillery.
            Assert.Contains(lines, l => l.Contains("preview stances: turret BastionBombardPrimary/BastionBombardToRecon/BastionBombardToArtillery, artillery BastionArtilleryDronePrimary/BastionArtilleryToBombard/BastionArtilleryToRecon"));

            Assert.Contains(lines, l => l.Contains("preview bird matGanymedeVulture")); // the preview wears the chosen skin
            // A fresh profile's locked variant is dropped before the preview sees it.
            var plain = Start.Example("--select", "--loadout", "utility=1");
            // With utility 1 dropped, the turret keeps the Assault skills and the artillery the
            // plain ones.
            Assert.Contains(plain, l => l.Contains("preview stances: turret BastionAssaultPrimary/BastionAssaultToRecon/BastionAssaultToArtillery, artillery BastionArtilleryPrimary/BastionArtilleryToAssault/BastionArtilleryToRecon"));
        }

        [Fact]
        public void ItemsShowOnHisAnchorsAndModdedScepterDisplaysAreBlanked()
        {
            // The --with scepter option loads the scepter item. Its display is blanked, while
            // vanilla items are placed on named child anchors of mdlBastion.
            var lines = Start.Example("--with", "scepter", "give ArmorPlate", "give ITEM_ANCIENT_SCEPTER", "give FallBoots", "equip Crowdfunder", "wait 0.1", "give ArmorPlate -1");
            Assert.Contains(lines, l => l.Contains("IDRS: blanked modded item display 'ITEM_ANCIENT_SCEPTER' on BastionRobot."));
            Assert.Contains(lines, l => l.Contains("display DisplayRepulsionArmorPlate on mdlBastion/Head for ArmorPlate"));
            // FallBoots get one display per foot.
            Assert.Contains(lines, l => l.Contains("display DisplayGravBoots on mdlBastion/FootL for FallBoots"));
            Assert.Contains(lines, l => l.Contains("display DisplayGravBoots on mdlBastion/FootR for FallBoots"));
            Assert.Empty(lines.With("for ITEM_ANCIENT_SCEPTER"));
            Assert.Contains(lines, l => l.Contains("display DisplayGoldGat on mdlBastion/Turret for Crowdfunder")); // equipment too
            // A rule whose key is unavailable only logs this line. Start.In would still have
            // failed the run on a nonzero exit or a Unity error line.
            Assert.Contains(lines, l => l.Contains("IDRS: key 'BFG' not available"));
        }
    }
}
