// Stand-in for the game's content loading: content pack providers (the game's own, read from the placeholder
// list, and each mod's) are run, and the catalogs are built from their packs with their indices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T>
    {
        internal readonly List<T> items = new List<T>();
        public void Add(T[] assets) => items.AddRange(assets);
        public int Length => items.Count;
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(),
            projectilePrefabs = new NamedAssetCollection<GameObject>(), networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public NamedAssetCollection<EquipmentDef> equipmentDefs = new NamedAssetCollection<EquipmentDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
    }

    /// <summary>
    /// ReportProgress discards its value in these stubs, unlike the game, whose arguments pass
    /// progress on to the loading screen.
    /// </summary>
    public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
    public class GetContentPackAsyncArgs { public readonly ContentPack output = new ContentPack(); public void ReportProgress(float progress) { } }
    public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        /// <summary>
        /// Runs a coroutine to its end in one call, stepping into nested enumerators and moving
        /// past any other yielded value without waiting, whereas the game spreads content loading
        /// over frames.
        /// </summary>
        static void Run(IEnumerator e) { while (e.MoveNext()) if (e.Current is IEnumerator inner) Run(inner); }

        /// <summary>Runs every provider, the game's first, then builds the catalogs from their packs.</summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider> { new GameContent() };
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack>();
            foreach (IContentPackProvider p in providers) Run(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (IContentPackProvider p in providers)
            {
                var args = new GetContentPackAsyncArgs();
                Run(p.GenerateContentPackAsync(args));
                packs.Add(args.output);
                ContentPack c = args.output;
                Trace.Write($"content {p.identifier}: {c.bodyPrefabs.Length} bodies, {c.survivorDefs.Length} survivors, {c.skillFamilies.Length} skill families, {c.skillDefs.Length} skills, {c.entityStateTypes.Length} states, {c.itemDefs.Length} items, {c.buffDefs.Length} buffs, {c.projectilePrefabs.Length} projectiles, {c.effectDefs.Length} effects, {c.unlockableDefs.Length} unlockables");
            }
            List<T> All<T>(Func<ContentPack, NamedAssetCollection<T>> pick) => packs.SelectMany(c => pick(c).items).ToList();

            ItemCatalog.defs = All(c => c.itemDefs).ToArray();
            for (int i = 0; i < ItemCatalog.defs.Length; i++) ItemCatalog.defs[i].itemIndex = (ItemIndex)i;
            EquipmentCatalog.defs = All(c => c.equipmentDefs).ToArray();
            for (int i = 0; i < EquipmentCatalog.defs.Length; i++) EquipmentCatalog.defs[i].equipmentIndex = (EquipmentIndex)i;
            List<BuffDef> buffs = All(c => c.buffDefs);
            for (int i = 0; i < buffs.Count; i++) buffs[i].buffIndex = (BuffIndex)i;
            List<SkillDef> skills = All(c => c.skillDefs);
            for (int i = 0; i < skills.Count; i++) skills[i].skillIndex = i;
            List<SkillFamily> families = All(c => c.skillFamilies);
            for (int i = 0; i < families.Count; i++) families[i].catalogIndex = i;
            BodyCatalog.prefabs = All(c => c.bodyPrefabs).ToArray();
            for (int i = 0; i < BodyCatalog.prefabs.Length; i++) BodyCatalog.prefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            UnlockableCatalog.defs = All(c => c.unlockableDefs).ToArray();
            RoR2.Projectile.ProjectileManager.catalog = All(c => c.projectilePrefabs);
            SurvivorCatalog.defs = All(c => c.survivorDefs).ToArray();
            RoR2Content.Items.HealthDecay = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("HealthDecay"));
            RoR2Content.Items.Feather = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex("Feather"));
            RoR2Content.Equipment.DroneBackup = EquipmentCatalog.defs.FirstOrDefault(d => d.name == "DroneBackup");

            foreach (SurvivorDef survivor in SurvivorCatalog.defs)
                Trace.Write($"survivor {survivor.cachedName} \"{Language.GetString(survivor.displayNameToken)}\": " + string.Join(", ", survivor.bodyPrefab.GetComponents<GenericSkill>()
                    .Select(slot => slot.skillName + " (" + string.Join(", ", slot.skillFamily.variants.Select(v => v.skillDef.skillName)) + ")")));

            foreach (IContentPackProvider p in providers) Run(p.FinalizeAsync(new FinalizeAsyncArgs()));
            BodyCatalog.availability.MakeAvailable();
            ItemCatalog.availability.MakeAvailable();
        }

        /// <summary>The game's own content: what its placeholder list declares.</summary>
        sealed class GameContent : IContentPackProvider
        {
            public string identifier => "RoR2";
            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                Placeholders game = Placeholders.Game;
                args.output.identifier = identifier;
                args.output.bodyPrefabs.Add(game.All<CharacterBody>().Select(b => b.gameObject).ToArray());
                args.output.itemDefs.Add(game.All<ItemDef>().ToArray());
                args.output.equipmentDefs.Add(game.All<EquipmentDef>().ToArray());
                yield break;
            }
        }
    }
}
