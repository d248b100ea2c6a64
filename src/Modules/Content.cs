/*
 * Holds every definition and prefab the mod adds in static lists, filled through the Add methods
 * while the mod sets itself up. ContentPacks registers itself as a content pack provider and, when
 * the game builds content packs, copies each list into the pack under the plugin's GUID. So all
 * registration must finish before the game asks for the pack; anything added later is left out.
 * The two other provider steps do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace BastionMod.Modules
{
    /// <summary>
    /// Collects everything the mod adds; ContentPacks hands it to the game when it loads content.
    /// </summary>
    internal static class Content
    {
        internal static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> masterPrefabs = new List<GameObject>();
        internal static readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static readonly List<GameObject> networkedObjectPrefabs = new List<GameObject>();
        internal static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        internal static readonly List<Type> entityStates = new List<Type>();
        internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        internal static readonly List<ItemDef> itemDefs = new List<ItemDef>();
        internal static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void AddCharacterBodyPrefab(GameObject prefab) => bodyPrefabs.Add(prefab);
        internal static void AddMasterPrefab(GameObject prefab) => masterPrefabs.Add(prefab);
        internal static void AddProjectilePrefab(GameObject prefab) => projectilePrefabs.Add(prefab);
        internal static void AddNetworkedObject(GameObject prefab) => networkedObjectPrefabs.Add(prefab);
        internal static void AddSurvivorDef(SurvivorDef survivorDef) => survivorDefs.Add(survivorDef);
        internal static void AddUnlockableDef(UnlockableDef unlockableDef) => unlockableDefs.Add(unlockableDef);
        internal static void AddSkillFamily(SkillFamily skillFamily) => skillFamilies.Add(skillFamily);
        internal static void AddSkillDef(SkillDef skillDef) => skillDefs.Add(skillDef);
        internal static void AddEntityState(Type entityState) => entityStates.Add(entityState);
        internal static void AddBuffDef(BuffDef buffDef) => buffDefs.Add(buffDef);
        internal static void AddItemDef(ItemDef itemDef) => itemDefs.Add(itemDef);

        /// <summary>
        /// Wraps the prefab in a new EffectDef, stores it and returns it to the caller.
        /// </summary>
        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            effectDefs.Add(effectDef);
            return effectDef;
        }
    }

    internal class ContentPacks : IContentPackProvider
    {
        public string identifier => BastionPlugin.GUID;

        /// <summary>
        /// Must run before the game collects providers; the handler adds this instance to the
        /// collection each time it is called.
        /// </summary>
        internal void Initialize() => ContentManager.collectContentPackProviders += add => add(this);

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack pack = args.output;
            pack.identifier = identifier;
            // ToArray copies each list as it stands now, so later changes to a list do not reach a
            // pack already built.
            pack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            pack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            pack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            pack.networkedObjectPrefabs.Add(Content.networkedObjectPrefabs.ToArray());
            pack.survivorDefs.Add(Content.survivorDefs.ToArray());
            pack.unlockableDefs.Add(Content.unlockableDefs.ToArray());
            pack.skillFamilies.Add(Content.skillFamilies.ToArray());
            pack.skillDefs.Add(Content.skillDefs.ToArray());
            pack.entityStateTypes.Add(Content.entityStates.ToArray());
            pack.buffDefs.Add(Content.buffDefs.ToArray());
            pack.itemDefs.Add(Content.itemDefs.ToArray());
            pack.effectDefs.Add(Content.effectDefs.ToArray());
            yield break;
        }

        /// <summary>
        /// Like LoadStaticContentAsync, this step returns at once with no work.
        /// </summary>
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
    }
}
