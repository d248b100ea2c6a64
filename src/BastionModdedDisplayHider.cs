/*
 * Runs at each run start and blanks Bastion's item displays for every catalog item whose lowercase
 * name contains a listed fragment, so those items show nothing on his model. It finds the body by
 * name, walks every item index, and clears both the rule set entry and the runtime rule group
 * slot. If the body, its CharacterModel or its rule set is missing, the run start does nothing.
 */
using System;
using RoR2;
using UnityEngine;
using ILogger = BastionMod.Log;

namespace BastionMod.Survivors.Bastion {
    internal static class BastionModdedDisplayHider {
        private static bool hooked;

        public static void Init() {
            if (hooked) {
                return;
            }

            hooked = true;
            Run.onRunStartGlobal += OnRunStartGlobal;
        }

        private static void OnRunStartGlobal(Run run) {
            BodyIndex index = BodyCatalog.FindBodyIndex(BastionPlugin.bodyName);
            if (index == BodyIndex.None) {
                return;
            }

            GameObject bodyPrefab = BodyCatalog.GetBodyPrefab(index);
            CharacterModel model = bodyPrefab ? bodyPrefab.GetComponentInChildren<CharacterModel>() : null;
            ItemDisplayRuleSet rules = model ? model.itemDisplayRuleSet : null;
            if (!rules) {
                return;
            }

            int itemCount = ItemCatalog.itemCount;
            // Matching is a case-insensitive substring test anywhere in the name; items with a
            // null or empty name are skipped.
            for (ItemIndex i = 0; (int) i < itemCount; i++) {
                ItemDef item = ItemCatalog.GetItemDef(i);
                if (item == null || string.IsNullOrEmpty(item.name)) {
                    continue;
                }

                string lowerName = item.name.ToLowerInvariant();
                bool hidden = false;
                foreach (string fragment in hiddenItemNameFragments) {
                    if (lowerName.Contains(fragment)) {
                        hidden = true;
                        break;
                    }
                }

                if (!hidden) {
                    continue;
                }

                rules.SetDisplayRuleGroup(item, DisplayRuleGroup.empty);

                // Also blank the already built runtime rule group array.
                DisplayRuleGroup[] displays = rules.runtimeItemRuleGroups;
                int id = (int) item.itemIndex;
                // The bounds check skips a null or shorter runtime array instead of indexing past
                // it.
                if (displays != null && id >= 0 && id < displays.Length) {
                    displays[id] = DisplayRuleGroup.empty;
                }

                Log.Debug($"IDRS: blanked modded item display '{item.name}' on {BastionPlugin.bodyName}.");
            }
        }

        /// <summary>
        /// Names are lowercased before the test, so entries here must be lowercase to match.
        /// </summary>
        private static readonly string[] hiddenItemNameFragments = { "scepter" };
    }
}
