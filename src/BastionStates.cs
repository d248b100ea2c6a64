/*
 * Registers the entity state types of Bastion's skills, mode transitions, deaths, emote and deploy
 * with the content module in one Init call.
 */
using BastionMod.Survivors.Bastion.Components;
using BastionMod.Survivors.Bastion.SkillStates;
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion {
    public static class BastionStates {
        /// <summary>
        /// Each call adds one type. A state class that needs registering must get its own line
        /// here, because nothing else in this method finds state types automatically.
        /// </summary>
        public static void Init() {
            Content.AddEntityState(typeof(Primary));
            Content.AddEntityState(typeof(SniperPrimary));
            Content.AddEntityState(typeof(ShotgunPrimary));

            Content.AddEntityState(typeof(ReconToArtillery));
            Content.AddEntityState(typeof(ReconToDroneArtillery));
            Content.AddEntityState(typeof(ReconToBombard));
            Content.AddEntityState(typeof(ReconToAssault));

            Content.AddEntityState(typeof(HealSelf));
            Content.AddEntityState(typeof(BastionGrenadeAim));

            Content.AddEntityState(typeof(AssaultPrimary));
            Content.AddEntityState(typeof(AssaultToArtillery));
            Content.AddEntityState(typeof(AssaultToRecon));

            Content.AddEntityState(typeof(BombardPrimary));
            Content.AddEntityState(typeof(BombardToArtillery));
            Content.AddEntityState(typeof(ArtilleryToBombard));
            Content.AddEntityState(typeof(BombardToRecon));

            Content.AddEntityState(typeof(ArtilleryPrimary));
            Content.AddEntityState(typeof(ArtilleryDronePrimary));
            Content.AddEntityState(typeof(ArtilleryToAssault));
            Content.AddEntityState(typeof(ArtilleryToRecon));

            Content.AddEntityState(typeof(BastionMinionDeath));
            Content.AddEntityState(typeof(BastionDeath));
            Content.AddEntityState(typeof(BastionEmote));
            Content.AddEntityState(typeof(TankDeploy));
        }
    }
}
