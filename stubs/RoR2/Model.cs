// Stand-in for the game's character models: item display rule sets applied to a model as the body's items and
// equipment change, skins and their application, and the HUD pieces the mod asks for (crosshair overrides, pings).
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text;
    }
}

namespace RoR2
{
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public static DisplayRuleGroup empty => new DisplayRuleGroup { rules = new ItemDisplayRule[0] };
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup
        {
            public Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        public DisplayRuleGroup[] runtimeItemRuleGroups;

        public void SetDisplayRuleGroup(Object keyAsset, DisplayRuleGroup group)
        {
            int i = Array.FindIndex(keyAssetRuleGroups, g => g.keyAsset == keyAsset);
            if (i < 0) keyAssetRuleGroups = keyAssetRuleGroups.Append(new KeyAssetRuleGroup { keyAsset = keyAsset, displayRuleGroup = group }).ToArray();
            else keyAssetRuleGroups[i].displayRuleGroup = group;
            runtimeItemRuleGroups = null;
        }

        public void GenerateRuntimeValues()
        {
            runtimeItemRuleGroups = new DisplayRuleGroup[ItemCatalog.itemCount];
            foreach (KeyAssetRuleGroup g in keyAssetRuleGroups)
                if (g.keyAsset is ItemDef item && item.itemIndex != ItemIndex.None) runtimeItemRuleGroups[(int)item.itemIndex] = g.displayRuleGroup;
        }

        internal DisplayRuleGroup For(ItemIndex index)
        {
            if (runtimeItemRuleGroups == null) GenerateRuntimeValues();
            return (int)index < runtimeItemRuleGroups.Length ? runtimeItemRuleGroups[(int)index] : DisplayRuleGroup.empty;
        }

        internal DisplayRuleGroup For(EquipmentDef equipment) => Array.Find(keyAssetRuleGroups, g => g.keyAsset == equipment).displayRuleGroup;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public ItemDisplayRuleSet itemDisplayRuleSet;
        readonly Dictionary<ItemIndex, List<GameObject>> displays = new Dictionary<ItemIndex, List<GameObject>>();
        EquipmentIndex shownEquipment = EquipmentIndex.None;
        List<GameObject> equipmentDisplays = new List<GameObject>();

        void Awake() { if (!body) body = GetComponentInParent<CharacterBody>(); }

        void Start()
        {
            if (!body) return;
            body.onInventoryChanged += UpdateDisplays;
            UpdateDisplays();
        }

        void OnDestroy() { if (body) body.onInventoryChanged -= UpdateDisplays; }

        /// <summary>Shows the display rules of each held item and of the equipment on the model's child locator entries, and drops those no longer held.</summary>
        void UpdateDisplays()
        {
            Inventory inventory = body ? body.inventory : null;
            if (!inventory || !itemDisplayRuleSet) return;
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                var index = (ItemIndex)i;
                bool held = inventory.GetItemCount(index) > 0, shown = displays.ContainsKey(index);
                if (held && !shown) displays[index] = Show(itemDisplayRuleSet.For(index), ItemCatalog.GetItemDef(index).name);
                else if (!held && shown)
                {
                    foreach (GameObject d in displays[index]) Destroy(d);
                    displays.Remove(index);
                }
            }
            if (inventory.currentEquipmentIndex == shownEquipment) return;
            foreach (GameObject d in equipmentDisplays) Destroy(d);
            shownEquipment = inventory.currentEquipmentIndex;
            EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef(shownEquipment);
            equipmentDisplays = equipment ? Show(itemDisplayRuleSet.For(equipment), equipment.name) : new List<GameObject>();
        }

        /// <summary>
        /// The rule type is not checked: a rule with a follower prefab is instantiated and one
        /// without is skipped, so a LimbMask rule hides no limb here, unlike the game.
        /// </summary>
        List<GameObject> Show(DisplayRuleGroup group, string what)
        {
            var list = new List<GameObject>();
            foreach (ItemDisplayRule rule in group.rules ?? new ItemDisplayRule[0])
            {
                Transform parent = GetComponent<ChildLocator>()?.FindChild(rule.childName);
                if (!parent || !rule.followerPrefab) continue;
                GameObject d = Object.Instantiate(rule.followerPrefab, parent);
                d.transform.localPosition = rule.localPos;
                d.transform.localRotation = Quaternion.Euler(rule.localAngles);
                d.transform.localScale = rule.localScale;
                list.Add(d);
                Trace.Write($"display {rule.followerPrefab.name} on {name}/{rule.childName} for {what}");
            }
            return list;
        }
    }

    public class SkinDef : ScriptableObject
    {
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }

        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];

        /// <summary>Applies the skin to a model instance: parts are found there by their path under rootObject.</summary>
        public void Apply(GameObject model)
        {
            T Here<T>(Component onPrefab) where T : Component => Relative(onPrefab.transform) is string path ? (path.Length == 0 ? model.transform : model.transform.Find(path))?.GetComponent<T>() : null;
            foreach (var info in rendererInfos) { Renderer r = info.renderer ? Here<Renderer>(info.renderer) : null; if (r) r.sharedMaterial = info.defaultMaterial; }
            foreach (var rep in meshReplacements) { var r = rep.renderer ? Here<SkinnedMeshRenderer>(rep.renderer) : null; if (r) r.sharedMesh = rep.mesh; }
            foreach (var act in gameObjectActivations) { Transform t = act.gameObject ? Here<Transform>(act.gameObject.transform) : null; if (t) t.gameObject.SetActive(act.shouldActivate); }
        }

        string Relative(Transform t)
        {
            var parts = new List<string>();
            for (; t && t.gameObject != rootObject; t = t.parent) parts.Insert(0, t.name);
            return t ? string.Join("/", parts) : null;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;

        void Start()
        {
            CharacterModel model = GetComponent<CharacterModel>();
            if (model && model.body) ApplySkin((int)model.body.skinIndex);
        }

        public void ApplySkin(int skinIndex)
        {
            if (skinIndex < 0 || skinIndex >= skins.Length) return;
            skins[skinIndex].Apply(gameObject);
            currentSkinIndex = skinIndex;
            Trace.Write($"skin {skins[skinIndex].name} on {name}");
        }
    }
}

namespace RoR2.UI
{
    public static class CrosshairUtils
    {
        public enum OverridePriority { Sprint, Skill, PrioritySkill }

        public class OverrideRequest : IDisposable
        {
            internal GameObject crosshair;
            internal CharacterBody body;
            public void Dispose() => Trace.Write($"crosshair {crosshair.name} released for {Trace.Name(body)}");
        }

        /// <summary>
        /// Priority is ignored and no crosshair is swapped: the request and its Dispose only write
        /// trace lines, unlike the game, which shows the crosshair of the highest-priority override
        /// until its request is disposed.
        /// </summary>
        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority)
        {
            Trace.Write($"crosshair {crosshairPrefab.name} requested for {body.name}");
            return new OverrideRequest { crosshair = crosshairPrefab, body = body };
        }
    }

    public class PingIndicator : MonoBehaviour
    {
        public GameObject pingOwner, pingTarget;
        public Vector3 pingOrigin, pingNormal;
        public TMPro.TextMeshPro pingText => GetComponentInChildren<TMPro.TextMeshPro>(true);

        /// <summary>Places the marker on its target and posts the game's own ping message.</summary>
        public void RebuildPing()
        {
            PurchaseInteraction p = pingTarget ? pingTarget.GetComponent<PurchaseInteraction>() : null;
            string what = p ? Language.GetString(p.displayNameToken) : Trace.Name(pingTarget);
            transform.position = pingOrigin;
            Trace.Write($"ping {Trace.Name(pingTarget)} at {Trace.F(pingOrigin)}");
            if (pingText) pingText.text = Trace.Name(pingOwner);
            Chat.AddMessage($"{Trace.Name(pingOwner)} has found: {what}");
        }
    }
}
