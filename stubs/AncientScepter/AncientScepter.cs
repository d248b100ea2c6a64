// Stand-in for the Ancient Scepter plugin: the scepter item (with a display on every body), and skills registered
// with it that replace the original in their slot while the body holds the scepter.
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using StandIn;
using UnityEngine;

namespace AncientScepter
{
    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        public static T instance { get; private set; }
        protected ItemBase() { instance = (T)this; }
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        public readonly ItemDef itemDef;
        readonly List<(SkillDef replacing, string bodyName, SkillDef target)> skills = new List<(SkillDef, string, SkillDef)>();

        public AncientScepterItem()
        {
            itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = "ITEM_ANCIENT_SCEPTER";
            itemDef.nameToken = "ITEM_ANCIENT_SCEPTER_NAME";
            itemDef.tier = ItemTier.Tier3;
        }

        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillDef targetDef)
        {
            skills.Add((replacingDef, targetBodyName, targetDef));
            Trace.Write($"AncientScepter: {replacingDef.skillName} replaces {targetDef.skillName} on {targetBodyName}{(replacingDef.icon ? ", icon " + replacingDef.icon.name : "")}");
            return true;
        }

        /// <summary>Each registered skill overrides its target's slot while the body holds the scepter.</summary>
        internal void Apply(CharacterBody body)
        {
            bool held = body.inventory && body.inventory.GetItemCount(itemDef) > 0;
            foreach (var (replacing, bodyName, target) in skills)
            {
                if (body.bodyIndex != BodyCatalog.FindBodyIndex(bodyName)) continue;
                foreach (GenericSkill slot in body.GetComponents<GenericSkill>())
                {
                    if (slot.baseSkill != target) continue;
                    if (held) slot.SetSkillOverride(this, replacing, GenericSkill.SkillOverridePriority.Upgrade);
                    else slot.UnsetSkillOverride(this, replacing, GenericSkill.SkillOverridePriority.Upgrade);
                }
            }
        }

        /// <summary>Gives every body's display rules the scepter, held at its chest.</summary>
        internal void AddDisplays()
        {
            // The display here is an empty GameObject clone, so nothing visible appears on a body,
            // whereas the Ancient Scepter item shows a modelled scepter.
            GameObject scene = new GameObject("DisplayAncientScepter");
            GameObject display = scene.InstantiateClone("DisplayAncientScepter", false);
            Object.Destroy(scene);
            foreach (GameObject prefab in BodyCatalog.allBodyPrefabs)
            {
                CharacterModel model = prefab.GetComponentInChildren<CharacterModel>(true);
                if (!model || !model.itemDisplayRuleSet) continue;
                model.itemDisplayRuleSet.SetDisplayRuleGroup(itemDef, new DisplayRuleGroup { rules = new[] { new ItemDisplayRule { followerPrefab = display, childName = "Chest", localScale = Vector3.one } } });
            }
        }
    }

    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandaloneAncientScepter", "1.1.0")]
    public class AncientScepterMain : BaseUnityPlugin, IContentPackProvider
    {
        AncientScepterItem item;
        public string identifier => "com.DestroyedClone.AncientScepter";

        void Awake()
        {
            item = new AncientScepterItem();
            ContentManager.collectContentPackProviders += add => add(this);
            CharacterBody.onBodyStartGlobal += body =>
            {
                body.onInventoryChanged += () => item.Apply(body);
                item.Apply(body);
            };
            Run.onRunStartGlobal += run => item.AddDisplays();
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.itemDefs.Add(new[] { item.itemDef });
            yield break;
        }
    }
}
