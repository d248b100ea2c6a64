/*
 * Adds a tank form that exists only when the Ancient Scepter plugin is loaded. Init clones each
 * utility skill variant of the body prefab and points the clone at TankDeploy. It records the
 * variant's original deploy state in deployStates and registers the clone with the scepter through
 * reflection. At run time IsTank reads the body's buffs. HasScepter looks the item up once and
 * counts it. TryGiveStarterScepter reuses that cached index on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Tank form: with the Ancient Scepter installed, each deploy skill gets a tank variant
    /// registered as its scepter upgrade. Without it, nothing is registered.
    /// </summary>
    internal static class BastionTank
    {
        /// <summary>
        /// Multiplied by 100 and cast to int for the skill description, so 0.6 reads as "60%
        /// speed".
        /// </summary>
        internal const float MoveSpeedFraction = 0.6f;

        /// <summary>
        /// Cast to int for the description text, so 30 reads as "30 more armor".
        /// </summary>
        internal const float BonusArmor = 30f;

        const string ScepterGuid = "com.DestroyedClone.AncientScepter";
        /// <summary>
        /// Set on the first HasScepter call whether or not the item is found, so the catalog is
        /// searched once and an ItemIndex.None result is kept for every later call.
        /// </summary>
        static bool scepterLookedUp;
        static ItemIndex scepterIndex = ItemIndex.None;

        // tank variant of each deploy skill → the deploy state of the skill it was cloned from.
        internal static readonly Dictionary<SkillDef, SerializableEntityStateType> deployStates = new Dictionary<SkillDef, SerializableEntityStateType>();

        internal static bool IsTank(CharacterBody body)
        {
            // Needs both the tank buff and the turret root buff; returns false while the tank buff
            // def is still unset.
            return body && BastionBuffs.tankDef != null && body.HasBuff(BastionBuffs.tankDef) && body.HasBuff(BastionBuffs.turretRootDef);
        }

        internal static bool HasScepter(CharacterBody body)
        {
            if (!body || !body.inventory) return false;
            if (!scepterLookedUp)
            {
                scepterLookedUp = true;
                scepterIndex = ItemCatalog.FindItemIndex("ITEM_ANCIENT_SCEPTER");
            }
            // Without a scepter item in the catalog this is always false, whatever the inventory
            // holds.
            return scepterIndex != ItemIndex.None && body.inventory.GetItemCountEffective(scepterIndex) > 0;
        }

        internal static bool TryGiveStarterScepter(CharacterBody body)
        {
            if (!NetworkServer.active || !body || !body.inventory) return false;
            // HasScepter comes before the index test in this chain, so its lazy lookup has filled
            // scepterIndex before the comparison. The return value only reports that server, body
            // and inventory were usable, not that an item was given.
            if (BastionConfig.startWithScepter.Value && body.isPlayerControlled && !HasScepter(body) && scepterIndex != ItemIndex.None)
                body.inventory.GiveItemPermanent(scepterIndex, 1);
            return true;
        }

        static Sprite LoadTankIcon(Sprite plain)
        {
            if (!plain) return null;
            // A plain sprite named Foo is looked up as the embedded resource
            // BastionMod.Icons.FooTank.png.
            string name = plain.name + "Tank";
            using (Stream stream = typeof(BastionTank).Assembly.GetManifestResourceStream("BastionMod.Icons." + name + ".png"))
            {
                if (stream == null) return null;
                byte[] bytes = new byte[stream.Length];
                // Stream.Read may return fewer bytes than asked, so reading loops until the buffer
                // is full or the stream ends.
                for (int i = 0; i < bytes.Length;) { int n = stream.Read(bytes, i, bytes.Length - i); if (n <= 0) break; i += n; }
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's own
                // size.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                texture.name = name;
                if (!texture.LoadImage(bytes)) return null;
                texture.wrapMode = TextureWrapMode.Clamp;
                // A centred pivot and the plain icon's pixelsPerUnit keep the tank icon scaled
                // like the icon it replaces; on a null return the clone keeps the copied plain
                // icon.
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), plain.pixelsPerUnit);
                sprite.name = name;
                return sprite;
            }
        }

        internal static void Init(GameObject bodyPrefab)
        {
            if (!Chainloader.PluginInfos.ContainsKey(ScepterGuid))
                return;
            try
            {
                Type scepterType = Type.GetType("AncientScepter.AncientScepterItem, AncientScepter");
                object instance = scepterType?.BaseType?.GetProperty("instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy)?.GetValue(null);
                // Found by the exact parameter list (SkillDef, string, SkillDef); the instance
                // comes from a public static property on the base type.
                var register = scepterType?.GetMethod("RegisterScepterSkill", new Type[] { typeof(SkillDef), typeof(string), typeof(SkillDef) });
                if (instance == null || register == null)
                {
                    Log.Warning("Tank form: Ancient Scepter is installed but its registration API was not found.");
                    return;
                }

                SkillFamily utility = bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily;
                foreach (SkillFamily.Variant variant in utility.variants)
                {
                    SkillDef defaultSkill = variant.skillDef;
                    if (!defaultSkill) continue;
                    SkillDef clone = UnityEngine.Object.Instantiate(defaultSkill);
                    clone.skillName = defaultSkill.skillName + "Tank";
                    clone.name = clone.skillName;
                    // Turns SYSAVAN_BASTION_RECON_TO_ASSAULT_NAME into
                    // SYSAVAN_BASTION_RECON_TO_ASSAULT_TANK_NAME, a key BastionTokens registers; a
                    // token without _NAME stays unchanged.
                    clone.skillNameToken = defaultSkill.skillNameToken.Replace("_NAME", "_TANK_NAME");
                    clone.skillDescriptionToken = defaultSkill.skillDescriptionToken.Replace("_DESCRIPTION", "_TANK_DESCRIPTION");
                    Sprite tankIcon = LoadTankIcon(defaultSkill.icon);
                    if (tankIcon) clone.icon = tankIcon;
                    // Must run before the next line overwrites activationState, or the original
                    // deploy state would be lost.
                    deployStates[clone] = defaultSkill.activationState;
                    clone.activationState = new SerializableEntityStateType(typeof(SkillStates.TankDeploy));
                    Modules.Content.AddSkillDef(clone);
                    register.Invoke(instance, new object[] { clone, BastionPlugin.bodyName, defaultSkill });
                }
            }
            catch (Exception e)
            {
                // Clones handled before the exception stay added and registered; the remaining
                // variants are skipped.
                Log.Warning("Tank form: could not register the Ancient Scepter skills — " + e);
            }
        }
    }
}
