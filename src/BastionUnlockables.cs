/*
 * Builds the UnlockableDefs for the Bastion survivor's character, skills and skins. Init creates
 * each one through CreateAndAddUnlockableDef. That method returns the def for a static field and
 * also appends it to unlockableDefs, so the fields stay null and the list stays empty until Init
 * has run. Icons are either loaded by name from the mod's main asset bundle or generated from four
 * colors by Skins.CreateSkinIcon.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Achievements;
using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace BastionMod.Survivors.Bastion
{
    public static class BastionUnlockables
    {
        /// <summary>
        /// Each def built by CreateAndAddUnlockableDef is added here with no duplicate check, so
        /// calling Init a second time adds a second copy of each.
        /// </summary>
        public static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();

        //Characters
        public static UnlockableDef CharacterUnlock = null;

        //Skills
        public static UnlockableDef ShotgunUnlock = null;
        public static UnlockableDef SniperUnlock = null;
        public static UnlockableDef GrenadeUnlock = null;
        public static UnlockableDef BombardUnlock = null;
        public static UnlockableDef DroneUnlock = null;

        //Skins
        public static UnlockableDef masterySkinUnlockableDef = null;
        public static UnlockableDef GildedSkinUnlock = null;
        public static UnlockableDef DecompileSkinUnlock = null;
        public static UnlockableDef PurgeSkinUnlock = null;
        public static UnlockableDef MeridianSkinUnlock = null;
        public static UnlockableDef HollowSkinUnlock = null;

        /// <summary>
        /// Must run before anything reads the unlock fields. Each call builds new ScriptableObjects
        /// and points the fields at the newest ones, while the list keeps the earlier instances as
        /// well.
        /// </summary>
        public static void Init()
        {
            // The character unlock takes its icon from the achievement class rather than from the
            // asset bundle.
            CharacterUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_CHARACTER_UNLOCKABLE", BastionUnlockAchievement.Sprite);
            SniperUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_CONSERVATION_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("iconSniper"));
            BombardUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_QUICK_KILL_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("iconBombard"));
            DroneUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_DRONEBUDDY_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("iconArtillery"));
            ShotgunUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_BOMBARDMULTI_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("iconShotgun"));
            GrenadeUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_LASTRESORT_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("iconHeal"));

            masterySkinUnlockableDef = CreateAndAddUnlockableDef("SYSAVAN_BASTION_MASTERY_UNLOCKABLE", Modules.Asset.MainAssetBundle.LoadAsset<Sprite>("texBastionIcon"));
            // Each skin unlock below gets an icon generated from four colors instead of a bundle
            // sprite. The mastery skin above is the only skin unlock that uses a bundle sprite.
            GildedSkinUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_CROWDFUNDER_UNLOCKABLE", Skins.CreateSkinIcon(new Color(0.8f, 0.64f, 0.36f), new Color(0.55f, 0.42f, 0.22f), new Color(0.30f, 0.23f, 0.13f), new Color(0.66f, 0.56f, 0.34f)));
            DecompileSkinUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_DECOMPILE_UNLOCKABLE", Skins.CreateSkinIcon(new Color(0.35f, 0.85f, 0.95f), new Color(0.95f, 0.60f, 0.12f), new Color(0.06f, 0.12f, 0.20f), new Color(0.70f, 0.72f, 0.50f)));
            MeridianSkinUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_MERIDIAN_UNLOCKABLE", Skins.CreateSkinIcon(new Color(0.93f, 0.95f, 0.96f), new Color(0.49f, 0.52f, 0.57f), new Color(0.12f, 0.13f, 0.15f), new Color(1f, 0.54f, 0.12f)));
            HollowSkinUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_ULTIMA_UNLOCKABLE", Skins.CreateSkinIcon(new Color(0.11f, 0.19f, 0.25f), new Color(0.17f, 0.30f, 0.39f), new Color(0.03f, 0.04f, 0.05f), new Color(0.30f, 1f, 0.45f)));
            PurgeSkinUnlock = CreateAndAddUnlockableDef("SYSAVAN_BASTION_PURGE_UNLOCKABLE", Skins.CreateSkinIcon(new Color(0.17f, 0.26f, 0.45f), new Color(0.14f, 0.30f, 0.20f), new Color(0.05f, 0.06f, 0.11f), new Color(1f, 0.42f, 0.72f)));
        }

        internal static UnlockableDef CreateAndAddUnlockableDef(string identifier, Sprite achievementIcon)
        {
            // Only cachedName, nameToken and achievementIcon are set on the new instance, and
            // every other field keeps its default.
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            // Both names are upper-cased. For example, "SYSAVAN_BASTION_MASTERY_UNLOCKABLE" gets
            // the name token "ACHIEVEMENT_SYSAVAN_BASTION_MASTERY_UNLOCKABLE_NAME".
            unlockableDef.cachedName = identifier.ToUpperInvariant();
            unlockableDef.nameToken = "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";
            unlockableDef.achievementIcon = achievementIcon;
            // The def is appended before it is returned, so the list follows the call order in
            // Init: character, then skills, then skins.
            unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }
    }
}
