/*
 * Builds item display rule sets for a character model. PopulateDisplays walks every body prefab in
 * the body catalog and records the key assets and follower prefabs its rules use, keyed by object
 * name, so LoadDisplay can return a prefab by name. CreateDisplayRule and
 * CreateDisplayRuleGroupWithRules build parented-prefab rules and key-asset groups from plain
 * values. ItemDisplaysBase.SetItemDisplays fills those tables, lets a subclass add groups to a
 * list, and installs the result on the model as a new rule set.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BastionMod.Modules
{
    internal static class ItemDisplays
    {
        /// <summary>Item and equipment defs by name, from every body's display rules in the catalog.</summary>
        internal static readonly Dictionary<string, Object> KeyAssets = new Dictionary<string, Object>();
        /// <summary>
        /// Entries are keyed by object name, so when two bodies use different prefabs with the same
        /// name, only the last one found is kept.
        /// </summary>
        private static readonly Dictionary<string, GameObject> displayPrefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Gathers the keys and display prefabs the game's bodies use, so rules can name them. Runs once the
        /// body catalog is built.
        /// </summary>
        internal static void PopulateDisplays()
        {
            // Neither dictionary is ever cleared, so each later call walks all bodies again and
            // overwrites the same keys instead of adding duplicates.
            foreach (GameObject bodyPrefab in BodyCatalog.allBodyPrefabs)
            {
                ModelLocator locator = bodyPrefab.GetComponent<ModelLocator>();
                // A body with no ModelLocator or no model transform gets null here, and the check
                // below skips it.
                CharacterModel model = locator && locator.modelTransform ? locator.modelTransform.GetComponent<CharacterModel>() : null;
                if (!model || !model.itemDisplayRuleSet) continue;
                foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in model.itemDisplayRuleSet.keyAssetRuleGroups)
                {
                    Object key = ResolveKeyAsset(group);
                    if (key) KeyAssets[key.name] = key;
                    foreach (ItemDisplayRule rule in group.displayRuleGroup.rules ?? new ItemDisplayRule[0])
                    {
                        GameObject follower = ResolveFollower(rule);
                        if (follower) displayPrefabs[follower.name] = follower;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the exact name recorded by PopulateDisplays. For an unknown name, or before
        /// that method has run, it logs a warning and returns null.
        /// </summary>
        internal static GameObject LoadDisplay(string name)
        {
            if (displayPrefabs.TryGetValue(name, out GameObject display)) return display;
            Log.Warning("IDRS: display prefab '" + name + "' not found.");
            return null;
        }

        internal static Object ResolveKeyAsset(ItemDisplayRuleSet.KeyAssetRuleGroup group) => group.keyAsset;

        internal static GameObject ResolveFollower(ItemDisplayRule rule) => rule.followerPrefab;

        internal static ItemDisplayRule CreateDisplayRule(GameObject itemPrefab, string childName, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            return new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = itemPrefab,
                childName = childName,
                localPos = position,
                localAngles = rotation,
                localScale = scale,
            };
        }

        internal static ItemDisplayRuleSet.KeyAssetRuleGroup CreateDisplayRuleGroupWithRules(Object keyAsset, params ItemDisplayRule[] rules)
        {
            return new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = keyAsset,
                displayRuleGroup = new DisplayRuleGroup { rules = rules },
            };
        }
    }
}

namespace BastionMod.Modules.Characters
{
    public abstract class ItemDisplaysBase
    {
        /// <summary>
        /// Builds a rule set from SetItemDisplayRules and gives it to the model.
        /// </summary>
        public void SetItemDisplays(CharacterModel model)
        {
            // This runs first so that LoadDisplay calls made inside SetItemDisplayRules can find
            // prefabs, which needs the body catalog to be built already.
            ItemDisplays.PopulateDisplays();
            ItemDisplayRuleSet ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.name = "idrs" + model.name;
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> rules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(rules);
            // Replaces any rule set the model had before. The groups are a copy of the list as it
            // stood when SetItemDisplayRules returned.
            ruleSet.keyAssetRuleGroups = rules.ToArray();
            model.itemDisplayRuleSet = ruleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
