/*
 * Loads BAS-10 as a BepInEx plugin whose Awake sets up config, assets, tokens, states, buffs,
 * items, unlockables, the survivor and the other modules in a fixed order, then registers the
 * content pack. It places the dormant unlock unit when the server begins the Wetland Aspect stage
 * and records BAS-10's body index once the body catalog is ready.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion;
using BepInEx;
using R2API;
using R2API.Networking;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod
{
    [BepInPlugin(GUID, "BAS-10", "1.0.0")]
    [BepInDependency(PrefabAPI.PluginGUID)]
    [BepInDependency(LanguageAPI.PluginGUID)]
    [BepInDependency(RecalculateStatsAPI.PluginGUID)]
    [BepInDependency(NetworkingAPI.PluginGUID)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.xoxfaby.BetterUI", BepInDependency.DependencyFlags.SoftDependency)]
    public class BastionPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.Sysavan.BAS10";

        /// <summary>The body's name; the achievements look BAS-10 up by it.</summary>
        public static string bodyName = "BastionRobot";

        /// <summary>BAS-10's body index, found once the body catalog is built.</summary>
        public static BodyIndex bodyIndex = BodyIndex.None;

        public static BastionPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);

            // Order matters: assets are loaded before the modules that read them, and the body
            // prefab that Init returns is passed to BastionTank.
            BastionConfig.Init();
            Modules.Asset.LoadAssetBundle();
            BastionAssets.Init(Modules.Asset.MainAssetBundle);
            BastionTokens.Init();
            BastionStates.Init();
            BastionBuffs.Init();
            BastionItems.Init();
            BastionUnlockables.Init();
            foreach (UnlockableDef unlockable in BastionUnlockables.unlockableDefs)
            {
                Content.AddUnlockableDef(unlockable);
            }
            GameObject bodyPrefab = BastionSurvivor.Init();
            BastionTank.Init(bodyPrefab);
            BastionSounds.Init();
            BastionCompat.Init();
            BastionHitboxDiag.Init();
            BastionModdedDisplayHider.Init();
            BastionWildThrinch.Init();
            Stage.onServerStageBegin += SpawnDormantBastion;

            NetworkingAPI.RegisterMessageType<RedLightsMessage>();
            new ContentPacks().Initialize();
            // Runs only after the body catalog is built; until then bodyIndex stays
            // BodyIndex.None.
            BodyCatalog.availability.CallWhenAvailable(() => bodyIndex = BodyCatalog.FindBodyIndex(bodyName));
        }

        /// <summary>The dormant BAS-10 that unlocks him stands on Wetland Aspect.</summary>
        private static void SpawnDormantBastion(Stage stage)
        {
            // Only the server spawns the unit, and only when its prefab is loaded and the stage's
            // scene is "foggyswamp".
            if (!NetworkServer.active || !BastionAssets.bas10Interactable || !stage.sceneDef || stage.sceneDef.cachedName != "foggyswamp")
            {
                return;
            }
            // A fixed position and a yaw of 200 degrees; NetworkServer.Spawn then sends the unit
            // to the clients.
            GameObject dormant = Object.Instantiate(BastionAssets.bas10Interactable, new Vector3(12f, 0f, 18f), Quaternion.Euler(0f, 200f, 0f));
            NetworkServer.Spawn(dormant);
        }
    }
}
