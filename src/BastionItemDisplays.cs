/*
 * Builds the item display rules for the Bastion survivor: each entry ties an item or equipment key
 * asset to a display prefab attached to a named child of the model, with a local position, Euler
 * rotation and scale. Everything happens inside one override that appends groups to the list it
 * receives. Two local helpers handle the cases that need care: one skips keys that are absent from
 * the KeyAssets table, and one copies the display prefab from another character body's rule set.
 * All other entries index the table directly and build their prefab from a name string.
 */
using System.Collections.Generic;
using BastionMod.Modules.Characters;
using RoR2;
using UnityEngine;
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Supplies the survivor's item display rules through the SetItemDisplayRules override of
    /// ItemDisplaysBase, and holds no state of its own.
    /// </summary>
    public class BastionItemDisplays : ItemDisplaysBase
    {
        /// <summary>
        /// Appends one KeyAssetRuleGroup per item to the list it is given. Groups appear in the
        /// list in the same order as the calls below. Each group holds one rule, except FallBoots
        /// and EliteFireEquipment, which place two copies of their prefab.
        /// </summary>
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
            // ---------- keys that may be missing are skipped ----------
            void SafeAdd(string keyName, string displayPrefab, string child, Vector3 pos, Vector3 rot, Vector3 scale)
            {
                // A key counts as unavailable if the table lacks it or maps it to null. In that
                // case a warning is logged and the method returns without adding anything, so one
                // missing item never stops the rules after it. For example, if "BFG" is not in the
                // table, no BFG group is added and the Jetpack call still runs.
                if (!ItemDisplays.KeyAssets.ContainsKey(keyName) || ItemDisplays.KeyAssets[keyName] == null) { Log.Warning($"IDRS: key '{keyName}' not available (Loader doesn't display it) — skipped."); return; }
                // Wraps a single rule in its own group. The prefab comes from LoadDisplay with the
                // given name, and the transform values are passed through unchanged.
                itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(
                    ItemDisplays.KeyAssets[keyName], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay(displayPrefab), child, pos, rot, scale) }));
            }

            // ---------- borrow the display prefab another body uses for a key ----------
            void AddFromBody(string bodyName, string keyName, string child, Vector3 pos, Vector3 rot, Vector3 scale)
            {
                // The whole lookup sits inside a try block. A missing body, a broken component
                // chain or a bad rule only logs a warning and skips this key, and the rest of the
                // method still runs.
                try
                {
                    // Loads the body prefab by name from the legacy resources path
                    // "Prefabs/CharacterBodies/".
                    var body = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyName);
                    // Follows the body to its ModelLocator, then the model transform, then the
                    // CharacterModel, to reach that body's rule set. If the prefab did not load,
                    // the Unity null check gives null right away.
                    ItemDisplayRuleSet idrs = body ? body.GetComponent<ModelLocator>()?.modelTransform.GetComponent<CharacterModel>()?.itemDisplayRuleSet : null;
                    // If the other body has no rule set, there is nothing to borrow, so the method
                    // logs a warning and stops.
                    if (idrs == null) { Log.Warning("IDRS: " + bodyName + " has no IDRS for " + keyName); return; }
                    // Scans the other body's groups in order, looking for the first one whose key
                    // asset has the requested name.
                    foreach (var group in idrs.keyAssetRuleGroups)
                    {
                        // The key is resolved through ItemDisplays, not read straight from the
                        // group. A key that fails to resolve makes the test below false and is
                        // passed over.
                        var key = ItemDisplays.ResolveKeyAsset(group);
                        // A group only matches if its key name is equal to keyName and it has at
                        // least one rule. Groups with an empty or null rule array are passed over,
                        // and the scan moves on to the next group.
                        if (key && key.name == keyName && group.displayRuleGroup.rules != null && group.displayRuleGroup.rules.Length != 0)
                        {
                            // Only the prefab is taken from the other body, through
                            // ResolveFollower on its first rule. The child name, position,
                            // rotation and scale are this model's own values. Any further rules in
                            // the matched group are not copied.
                            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(
                                key, new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.ResolveFollower(group.displayRuleGroup.rules[0]), child, pos, rot, scale) }));
                            // Stops after the first match, so at most one group is added for each
                            // call.
                            return;
                        }
                    }
                    // Reached only when no group matched, which means nothing was added for this
                    // key.
                    Log.Warning("IDRS: '" + keyName + "' not found in " + bodyName + " IDRS");
                }
                catch (System.Exception e) { Log.Warning("IDRS AddFromBody failed for " + keyName + ": " + e.Message); }
            }

            // The BFG goes through the skipping helper, so if the key is not present the list
            // simply lacks it. It attaches to the left shoulder at a uniform scale of 0.006.
            SafeAdd("BFG", "DisplayBFG", "ShoulderL", new Vector3(-0.00112f, -0.00023f, -0.00105f), new Vector3(357.9245f, 86.66082f, 270.8715f), new Vector3(0.006f, 0.006f, 0.006f));
            // Jetpack uses the bug-wings prefab on the back. Its scale is ten times wider on x
            // than on y and z (0.01 against 0.002), which flattens the wings along one axis.
            SafeAdd("Jetpack", "DisplayBugWings", "Back", new Vector3(-0.00001f, -0.00077f, -0.00001f), new Vector3(320.449f, 90.59616f, 179.8104f), new Vector3(0.01f, 0.002f, 0.002f));

            // Crowdfunder — borrow Commando's display art.
            AddFromBody("CommandoBody", "Crowdfunder", "Turret", new Vector3(-0.00034f, 0.00396f, 0.00962f), new Vector3(273.4358f, 179.3558f, 0.60108f), new Vector3(0.002f, 0.002f, 0.002f));

            // From here on, keys are read from KeyAssets with no presence or null check, unlike
            // SafeAdd. The transform values share the model's small scale: offsets sit around
            // 0.001 to 0.01, and Euler angles are in degrees.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["ArmorPlate"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayRepulsionArmorPlate"), "Head", new Vector3(-0.00038f, 0.00362f, 0.00031f), new Vector3(348.1421f, 180f, 178.3234f), new Vector3(0.0045f, 0.0045f, 0.0030f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["ArmorReductionOnHit"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayWarhammer"), "HandArm", new Vector3(-0.00051f, 0.00807f, 0.00565f), new Vector3(0.00001f, 0f, 90f), new Vector3(0.002f, 0.002f, 0.002f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["AttackSpeedOnCrit"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayWolfPelt"), "Head", new Vector3(-0.00001f, 0.00372f, 0.00054f), new Vector3(0, 0, 0), new Vector3(0.007f, 0.007f, 0.007f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Bandolier"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayBandolier"), "Chest", new Vector3(-0.00029f, 0.00037f, -0.00025f), new Vector3(1.91232f, 52.00823f, 1.3357f), new Vector3(0.009f, 0.011f, 0.011f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["BarrierOnOverHeal"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayAegis"), "GunArm", new Vector3(-0.00121f, 0.00424f, -0.00023f), new Vector3(276.2267f, 90.87523f, 179.0724f), new Vector3(0.003f, 0.003f, 0.0040f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Behemoth"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayBehemoth"), "GunArm", new Vector3(-0.00013f, 0.0059f, 0.00011f), new Vector3(0.10061f, 0.05675f, 180.0234f), new Vector3(0.0011f, 0.001f, 0.0011f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["BleedOnHit"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayTriTip"), "ArtilleryMuzzle", new Vector3(0.00003f, 0.00016f, 0f), new Vector3(270, 0, 0), new Vector3(0.005f, 0.005f, 0.005f)) }));
            // The hook hangs from the back, turned 270 degrees about x so that it lies along the
            // model's back.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["BounceNearby"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayHook"), "Back", new Vector3(0.00132f, -0.00201f, 0f), new Vector3(270, 271.6931f, 0f), new Vector3(0.008f, 0.008f, 0.008f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Clover"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayClover"), "Head", new Vector3(0.00001f, 0.00408f, 0.00009f), new Vector3(0, 0, 0), new Vector3(0.008f, 0.008f, 0.008f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["CritDamage"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayLaserSight"), "Turret", new Vector3(0.00117f, 0.00584f, -0.00063f), new Vector3(0f, 180f, 0f), new Vector3(0.002f, 0.002f, 0.002f)) }));
            // The glasses sit on the Turret child rather than on Head. The void glasses two lines
            // down attach to Head, so each one has its own offsets.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["CritGlasses"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayGlasses"), "Turret", new Vector3(0.00223f, 0.00541f, -0.00051f), new Vector3(0f, 90f, 0f), new Vector3(0.0042f, 0.004f, 0.004f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["CritGlassesVoid"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayGlassesVoid"), "Head", new Vector3(-0.00002f, 0.00261f, 0.00129f), new Vector3(0, 0, 0), new Vector3(0.0015f, 0.0028f, 0.002f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Dagger"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayDagger"), "Chest", new Vector3(-0.00079f, 0.00002f, 0.0021f), new Vector3(270f, 270f, 0f), new Vector3(0.008f, 0.008f, 0.008f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["EquipmentMagazine"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayBattery"), "Chest", new Vector3(0.00107f, 0.00338f, 0.00007f), new Vector3(292.1796f, 85.54549f, 305.8578f), new Vector3(0.0032f, 0.0032f, 0.0018f)) }));
            // FallBoots places two copies of the same prefab, one on each foot. Both use a zero
            // offset and zero rotation, so each copy sits exactly on its foot's origin.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["FallBoots"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayGravBoots"), "FootL", new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0.007f, 0.007f, 0.007f)), ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayGravBoots"), "FootR", new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0.007f, 0.007f, 0.007f)) }));
            // The snail is scaled to 0.001 on every axis, which makes it the smallest display on
            // the chest.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["HealWhileSafe"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplaySnail"), "Chest", new Vector3(0.00089f, -0.00003f, -0.00195f), new Vector3(1.54873f, 12.65052f, 268.7562f), new Vector3(0.001f, 0.001f, 0.001f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["LunarPrimaryReplacement"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayBirdEye"), "Head", new Vector3(0.00000f, 0.0027f, 0.00107f), new Vector3(277.3237f, 354.4643f, 5.18912f), new Vector3(0.0025f, 0.0025f, 0.0025f)) }));
            // Mushroom and MushroomVoid use the same child and identical transform values. If one
            // is moved, the other must be moved to match so the two line up.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Mushroom"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayMushroom"), "ShoulderL", new Vector3(0.00045f, 0.00318f, -0.00214f), new Vector3(0f, 90, 270), new Vector3(0.001f, 0.001f, 0.001f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["MushroomVoid"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayMushroomVoid"), "ShoulderL", new Vector3(0.00045f, 0.00318f, -0.00214f), new Vector3(0f, 90, 270), new Vector3(0.001f, 0.001f, 0.001f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["PersonalShield"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayShieldGenerator"), "Chest", new Vector3(-0.00212f, 0.00268f, 0.00003f), new Vector3(11.91875f, 269.9003f, 179.9076f), new Vector3(0.002f, 0.002f, 0.002f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Phasing"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayStealthkit"), "Pelvis", new Vector3(0.00143f, 0.00110f, 0.00004f), new Vector3(90f, 270f, 0f), new Vector3(0.0031f, 0.005f, 0.0031f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["ShockNearby"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayTeslaCoil"), "Pelvis", new Vector3(-0.00024f, 0.00034f, 0), new Vector3(0f, 0f, 180), new Vector3(0.0055f, 0.004f, 0.0055f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["UtilitySkillMagazine"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayAfterburnerShoulderRing"), "Turret", new Vector3(-0.0031f, 0.0041f, -0.0006f), new Vector3(0, 0, 270), new Vector3(0.009f, 0.008f, 0.009f)) }));
            // BossHunter and BossHunterConsumed share the same child, position, rotation and
            // scale, so the used tricorn appears exactly where the ghost version was.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["BossHunter"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayTricornGhost"), "Head", new Vector3(0.00012f, 0.00456f, 0.00075f), new Vector3(0f, 180f, 0f), new Vector3(0.008f, 0.008f, 0.008f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["BossHunterConsumed"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayTricornUsed"), "Head", new Vector3(0.00012f, 0.00456f, 0.00075f), new Vector3(0f, 180f, 0f), new Vector3(0.008f, 0.008f, 0.008f)) }));
            
            // The water pack goes on the back at a uniform scale of 0.0013, rotated 90 degrees
            // about x and 80 degrees about y.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(
                ItemDisplays.KeyAssets["Cleanse"],
                new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayWaterPack"), "Back", new Vector3(-0.00594f, -0.00195f, 0.00003f), new Vector3(90f, 80f, 0f), new Vector3(0.0013f, 0.0013f, 0.0013f)) }));
            
            // The fire elite equipment adds two horns to the Head child from the same prefab. Each
            // horn has its own offset and rotation, so the pair sits as two separate horns.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["EliteFireEquipment"], new ItemDisplayRule[] {
                ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteHorn"), "Head", new Vector3(0.00023f, 0.00326f, 0.00008f), new Vector3(79.30444f, 229.0373f, 173.918f), new Vector3(0.001f, 0.001f, 0.001f)),
                ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteHorn"), "Head", new Vector3(-0.00005f, 0.00342f, -0.00017f), new Vector3(79.99999f, 91.65634f, 180f), new Vector3(0.001f, 0.001f, 0.001f))
            }));
            // The haunted crown sits far higher on Head than the other head items: 0.00801 up,
            // against about 0.003 to 0.004 for most.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["EliteHauntedEquipment"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteStealthCrown"), "Head", new Vector3(-0.00011f, 0.00801f, -0.00039f), new Vector3(0f, 0f, 0f), new Vector3(0.001f, 0.001f, 0.001f)) }));
            // The ice crown is scaled to 0.0003, and the poison crown below it to 0.0005. Both are
            // rotated 270 degrees about x.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["EliteIceEquipment"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteIceCrown"), "Head", new Vector3(-0.00005f, 0.00409f, -0.0002f), new Vector3(270f, 0f, 0f), new Vector3(0.0003f, 0.0003f, 0.0003f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["EliteLunarEquipment"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteLunar,Eye"), "Head", new Vector3(-0.00004f, 0.00345f, -0.00197f), new Vector3(90f, 0f, 0f), new Vector3(0.008f, 0.009f, 0.008f)) }));
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["ElitePoisonEquipment"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayEliteUrchinCrown"), "Head", new Vector3(-0.00004f, 0.00415f, -0.00004f), new Vector3(270f, 0.00001f, 0f), new Vector3(0.0005f, 0.0005f, 0.0005f)) }));
            // The volatile battery sits on the Turret child at nearly uniform scale, slightly
            // thinner on z (0.0022 against 0.0023).
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["QuestVolatileBattery"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayBatteryArray"), "Turret", new Vector3(-0.00027f, 0.00671f, -0.00064f), new Vector3(270f, 0, 0), new Vector3(0.0023f, 0.0023f, 0.0022f)) }));
            // The saw uses the follower display prefab attached to Chest. It has a large downward
            // offset (-0.01323 on y) compared with the other chest items.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Saw"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplaySawmerangFollower"), "Chest", new Vector3(0.00197f, -0.01323f, -0.00353f), new Vector3(359.0983f, 264.1153f, 0.04938f), new Vector3(0.002f, 0.002f, 0.002f)) }));
            // The scanner is placed at the right shoulder's origin and only rotated, 270 degrees
            // about y and 90 degrees about z.
            itemDisplayRules.Add(ItemDisplays.CreateDisplayRuleGroupWithRules(ItemDisplays.KeyAssets["Scanner"], new ItemDisplayRule[] { ItemDisplays.CreateDisplayRule(ItemDisplays.LoadDisplay("DisplayScanner"), "ShoulderR", new Vector3(0, 0, 0), new Vector3(0f, 270f, 90f), new Vector3(0.004f, 0.004f, 0.004f)) }));
        }
    }
}
