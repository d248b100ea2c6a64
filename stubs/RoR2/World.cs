// Stand-in for the game's world: items, equipment and pickups with their catalogs, purchase interactions,
// pressure plates, runs, stages and scenes, the teleporter, chat, language tokens and the game's resource paths.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }
    public enum CostTypeIndex { None, Money }
    public enum DifficultyIndex { Easy, Normal, Hard }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public ItemTier tier = ItemTier.NoTier;
    }

    public class ExpansionDef : ScriptableObject { }

    public class EquipmentDef : ScriptableObject
    {
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ExpansionDef requiredExpansion;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
    }

    public class ResourceAvailability
    {
        Action pending;
        public bool available { get; private set; }
        public void CallWhenAvailable(Action callback) { if (available) callback(); else pending += callback; }
        internal void MakeAvailable() { available = true; Action p = pending; pending = null; p?.Invoke(); }
    }

    public static class ItemCatalog
    {
        internal static ItemDef[] defs = new ItemDef[0];
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static int itemCount => defs.Length;
        public static ItemDef GetItemDef(ItemIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
        public static ItemIndex FindItemIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.itemIndex ?? ItemIndex.None;
    }

    public static class EquipmentCatalog
    {
        internal static EquipmentDef[] defs = new EquipmentDef[0];
        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => (int)index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
        public static EquipmentIndex FindEquipmentIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.equipmentIndex ?? EquipmentIndex.None;
    }

    public static class BodyCatalog
    {
        internal static GameObject[] prefabs = new GameObject[0];
        public static readonly ResourceAvailability availability = new ResourceAvailability();
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = Array.FindIndex(prefabs, p => p.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }
        public static GameObject GetBodyPrefab(BodyIndex index) => (int)index >= 0 && (int)index < prefabs.Length ? prefabs[(int)index] : null;
    }

    public static class UnlockableCatalog
    {
        internal static UnlockableDef[] defs = new UnlockableDef[0];
        public static UnlockableDef GetUnlockableDef(string name) => defs.FirstOrDefault(d => d.cachedName == name);
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }

    public static class SurvivorCatalog
    {
        internal static SurvivorDef[] defs = new SurvivorDef[0];
        public static IEnumerable<SurvivorDef> allSurvivorDefs => defs;
    }

    public static class RoR2Content
    {
        public static class Items
        {
            public static ItemDef HealthDecay, Feather;
        }
        public static class Equipment
        {
            public static EquipmentDef DroneBackup;
        }
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public static event Action<EquipmentSlot, EquipmentIndex> onServerEquipmentActivated;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EquipmentIndex equipmentIndex => characterBody && characterBody.inventory ? characterBody.inventory.currentEquipmentIndex : EquipmentIndex.None;

        /// <summary>
        /// Only checks that some equipment is held before raising the event, unlike the game, which
        /// also needs a charge off cooldown, spends that charge and carries out the equipment's
        /// effect.
        /// </summary>
        public bool ExecuteIfReady()
        {
            if (equipmentIndex == EquipmentIndex.None) return false;
            Trace.Write($"equipment {EquipmentCatalog.GetEquipmentDef(equipmentIndex).name} activated by {name}");
            onServerEquipmentActivated?.Invoke(this, equipmentIndex);
            return true;
        }
    }

    /// <summary>The event on Prime Meridian.</summary>
    public static class MeridianEventTriggerInteraction
    {
        public static event Action onMeridianEventCompletedGlobal;
        public static void Complete() { Trace.Write("Prime Meridian event completed"); onMeridianEventCompletedGlobal?.Invoke(); }
    }

    /// <summary>What lies beyond the door of Soulbound Threshold.</summary>
    public static class SoulboundThreshold
    {
        public static event Action onGuardianDefeatedGlobal;
        public static void DefeatGuardian() { Trace.Write("Soulbound Threshold guardian defeated"); onGuardianDefeatedGlobal?.Invoke(); }
    }

    public struct PickupIndex
    {
        internal string name;
        public override string ToString() => name;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
        public UniquePickup(PickupIndex pickupIndex) { this.pickupIndex = pickupIndex; }
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex index) => new PickupIndex { name = "ItemIndex." + ItemCatalog.GetItemDef(index)?.name };
        public static PickupIndex FindPickupIndex(EquipmentIndex index) => new PickupIndex { name = "EquipmentIndex." + EquipmentCatalog.GetEquipmentDef(index)?.name };
    }

    public static class GenericPickupController
    {
        public static void SendPickupMessage(CharacterMaster master, UniquePickup pickup) =>
            Trace.Write($"pickup message {pickup.pickupIndex} for {Trace.Name(master)}");
    }

    public static class PickupDropletController
    {
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) =>
            Trace.Write($"droplet {pickupIndex} at {Trace.F(position)} velocity {Trace.F(velocity)}");
    }

    public static class InstanceTracker
    {
        /// <summary>
        /// Searches the scene on each call and returns a new list, whereas the game hands back the
        /// list that tracked components register themselves in.
        /// </summary>
        public static List<T> GetInstancesList<T>() where T : Component => Object.FindObjectsOfType<T>().ToList();
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken, contextToken;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public int cost;
        public bool automaticallyScaleCostWithDifficulty = true;
        public bool available = true;

        public void SetAvailable(bool newAvailable) => available = newAvailable;

        public bool CanBeAffordedByInteractor(Interactor activator) => On.RoR2.PurchaseInteraction.CallCanBeAffordedByInteractor(this, activator);
        /// <summary>
        /// Affordable only when there is no cost type or the cost is zero or less, unlike the game,
        /// which checks the interactor's money or other resource against the cost.
        /// </summary>
        internal bool CanBeAffordedByInteractorOriginal(Interactor activator) => costType == CostTypeIndex.None || cost <= 0;

        public void OnInteractionBegin(Interactor activator) => On.RoR2.PurchaseInteraction.CallOnInteractionBegin(this, activator);
        internal void OnInteractionBeginOriginal(Interactor activator)
        {
            // No cost is paid here; the game takes the cost from the interactor before the
            // interaction goes ahead.
            if (!CanBeAffordedByInteractor(activator)) return;
            Trace.Write($"purchase {displayNameToken} by {Trace.Name(activator)}");
            GlobalEventManager.Interaction(activator, gameObject);
        }
    }

    public static partial class GlobalEventManager
    {
        public static event Action<Interactor, PurchaseInteraction, GameObject> OnInteractionsGlobal;
        internal static void Interaction(Interactor who, GameObject target) => OnInteractionsGlobal?.Invoke(who, target.GetComponent<PurchaseInteraction>(), target);
    }

    public class PressurePlateController : MonoBehaviour
    {
        public bool enableOverlapSphere = true;
        public float overlapSphereRadius = 1f;
        bool pressed;

        void FixedUpdate()
        {
            // A press or release is only traced in this stub, while the game's plate also fires
            // its switch events.
            bool now = enableOverlapSphere && Physics.OverlapSphere(transform.position, overlapSphereRadius, (1 << Layers.FakeActor) | (1 << Layers.EntityPrecise)).Length > 0;
            if (now == pressed) return;
            pressed = now;
            Trace.Write($"pressure plate {name} {(now ? "pressed" : "released")}");
        }
    }

    public class Xoroshiro128Plus
    {
        readonly System.Random rng;
        /// <summary>
        /// Seeds System.Random with the seed cut to an int, so the numbers differ from those of the
        /// game's xoroshiro128+ generator for the same seed.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) { rng = new System.Random((int)seed); }
        public int RangeInt(int minInclusive, int maxExclusive) => rng.Next(minInclusive, maxExclusive);
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName, nameToken;
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance => Object.FindObjectsOfType<SceneInfo>().FirstOrDefault();
        public Navigation.NodeGraph groundNodes;
    }

    public class Run : MonoBehaviour
    {
        public static Run instance { get; private set; }
        public Xoroshiro128Plus stageRng = new Xoroshiro128Plus(1);
        public DifficultyIndex selectedDifficulty = DifficultyIndex.Normal;
        public readonly HashSet<ExpansionDef> enabledExpansions = new HashSet<ExpansionDef>();
        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public bool IsExpansionEnabled(ExpansionDef expansionDef) => enabledExpansions.Contains(expansionDef);

        public void BeginGameOver(GameEndingDef ending)
        {
            Trace.Write($"game over: {ending.name} on {selectedDifficulty}");
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = ending });
        }

        void Awake() => instance = this;
        void Start() => onRunStartGlobal?.Invoke(this);
    }

    public class GameEndingDef : ScriptableObject
    {
        public bool isWin;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    /// <summary>The offering of the Collective: a survivor accepts or rejects it.</summary>
    public static class CollectiveOffering
    {
        public static event Action<CharacterBody, bool> onOfferingResolvedGlobal;
        public static void Resolve(CharacterBody body, bool accepted)
        {
            Trace.Write($"offering of the Collective {(accepted ? "accepted" : "rejected")} by {Trace.Name(body)}");
            onOfferingResolvedGlobal?.Invoke(body, accepted);
        }
    }

    public class Stage : MonoBehaviour
    {
        public static Stage instance { get; private set; }
        public SceneDef sceneDef;
        public static event Action<Stage> onServerStageBegin;
        void Awake() => instance = this;
        void Start() => onServerStageBegin?.Invoke(this);
    }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static event Action<TeleporterInteraction> onTeleporterBeginChargingGlobal, onTeleporterChargedGlobal;
        /// <summary>Charging summons the teleporter boss.</summary>
        public void BeginCharging()
        {
            Trace.Write("teleporter charging");
            Game.SpawnMonster("LemurianBody", transform.position + new Vector3(0f, 0f, 5f), true);
            onTeleporterBeginChargingGlobal?.Invoke(this);
        }
        public void FinishCharging() { Trace.Write("teleporter charged"); onTeleporterChargedGlobal?.Invoke(this); }
    }

    public static class Chat
    {
        public abstract class ChatMessageBase { public abstract string ConstructChatString(); }
        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public override string ConstructChatString() => Language.GetString(baseToken);
        }

        public static void AddMessage(string message) => On.RoR2.Chat.CallAddMessage(message);
        internal static void AddMessageOriginal(string message) => Trace.Write("chat: " + message);
        /// <summary>
        /// Adds the message locally only, whereas the game sends a broadcast message to every
        /// client.
        /// </summary>
        public static void SendBroadcastChat(ChatMessageBase message) => AddMessage(message.ConstructChatString());
    }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string s) ? s : token;
    }

    /// <summary>The game's Resources paths, served from the stand-in's placeholder list.</summary>
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object => Placeholders.Game.Load<T>(path);
    }
}

namespace RoR2.Navigation
{
    public class NodeGraph : ScriptableObject
    {
        public struct Node { public Vector3 position; }
        public Node[] nodes = new Node[0];
    }
}
