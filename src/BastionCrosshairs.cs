/*
 * Maps a primary skill to a vanilla crosshair prefab through its activation state type and loads
 * each prefab from Addressables on first request. For returns null for a missing skill or an
 * unmapped state, and also when the load failed.
 */
using System;
using System.Collections.Generic;
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.SkillStates;
using RoR2;
using RoR2.Skills;
using RoR2BepInExPack.GameAssetPathsBetter;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BastionMod.Survivors.Bastion
{
    // Picks a vanilla crosshair per weapon, keyed by the primary skill's activation state.
    // Each crosshair is loaded once and cached; weapons without an entry get none.
    internal static class BastionCrosshairs
    {
        /// <summary>
        /// Keyed by state type, so a new weapon state needs its own row; the two artillery states
        /// share an address but get separate cache entries.
        /// </summary>
        private static readonly Dictionary<Type, string> keys = new Dictionary<Type, string>
        {
            { typeof(ShotgunPrimary), RoR2_Base_Bandit2.Bandit2Crosshair_prefab },
            { typeof(SniperPrimary), RoR2_Base_UI.SimpleDotCrosshair_prefab },
            { typeof(AssaultPrimary), RoR2_Base_Toolbot.SMGCrosshair_prefab },
            { typeof(BombardPrimary), RoR2_Base_Toolbot.ToolbotGrenadeLauncherCrosshair_prefab },
            { typeof(ArtilleryPrimary), RoR2_Base_UI.WideBracketCrosshair_prefab },
            { typeof(ArtilleryDronePrimary), RoR2_Base_UI.WideBracketCrosshair_prefab },
        };

        private static readonly Dictionary<Type, GameObject> loaded = new Dictionary<Type, GameObject>();

        internal static GameObject For(SkillDef primary)
        {
            Type weaponState = primary ? primary.activationState.stateType : null;
            if (weaponState == null || !keys.TryGetValue(weaponState, out string key))
            {
                return null;
            }
            if (!loaded.TryGetValue(weaponState, out GameObject crosshair))
            {
                try
                {
                    // WaitForCompletion blocks the calling thread until the asset is loaded, so
                    // the first request for each weapon waits on the load.
                    crosshair = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
                }
                catch (Exception e)
                {
                    Log.Warning("Crosshair for " + weaponState.Name + " could not be loaded: " + e.Message);
                }
                // Stored even when null after a failure, so a bad address is warned about once and
                // never retried.
                loaded[weaponState] = crosshair;
            }
            return crosshair;
        }
    }
}
