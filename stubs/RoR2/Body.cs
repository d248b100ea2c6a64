// Stand-in for the game's characters: bodies with stats recalculated from base stats, levels, buffs and R2API's
// stat hook; health, healing, damage and death; inventories, masters and summons; motors, input and models.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }
    public NameTransformPair[] transformPairs = new NameTransformPair[0];
    public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
}

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    [Flags] public enum DamageType : uint { Generic = 0, NonLethal = 1, BypassArmor = 2, IgniteOnHit = 128, DoT = 1024 }
    public enum DamageColorIndex { Default, Bleed, Item }
    public struct ProcChainMask { }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo();
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo { damageType = t };
        public static DamageTypeCombo operator |(DamageTypeCombo c, DamageType t) => new DamageTypeCombo { damageType = c.damageType | t };
        public override string ToString() => damageType.ToString();
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient = 1f;
        public bool crit;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster victimMaster, attackerMaster;
        public float damageDealt;
        public DamageReport(DamageInfo info, HealthComponent victim, float dealt)
        {
            damageInfo = info;
            this.victim = victim;
            victimBody = victim.body;
            victimMaster = victimBody ? victimBody.master : null;
            attackerBody = info.attacker ? info.attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            damageDealt = dealt;
        }
    }

    public class DamageDealtMessage
    {
        public GameObject victim, attacker;
        public float damage;
        public DamageTypeCombo damageType;
    }

    public static partial class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageDealtMessage> onClientDamageNotified;
        internal static void Death(DamageReport r) => onCharacterDeathGlobal?.Invoke(r);
        internal static void Notify(DamageDealtMessage m) => onClientDamageNotified?.Invoke(m);
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public BuffIndex buffIndex = BuffIndex.None;
    }
    public enum BuffIndex { None = -1 }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 4, Unmovable = 8 }

        public string baseNameToken, subtitleNameToken;
        public BodyIndex bodyIndex = BodyIndex.None;
        public BodyFlags bodyFlags;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseRegen = 1f, levelRegen = 0.2f, baseArmor, levelArmor;
        public float baseDamage = 12f, levelDamage = 2.4f, baseAttackSpeed = 1f, levelAttackSpeed, baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAcceleration = 80f, baseCrit = 1f, levelCrit, baseJumpPower = 15f;
        public Color bodyColor = Color.white;
        public bool isPlayerControlled;
        public float level = 1f;
        public uint skinIndex;
        public CharacterMaster master;
        public Transform coreTransform;
        int[] buffs = new int[0];
        float aimTimer;

        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float crit { get; private set; }

        /// <summary>
        /// This is always true in this stub. In the game it holds only on the side with authority
        /// over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Inventory inventory => master ? master.inventory : null;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HurtBoxGroup hurtBoxGroup => modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<HurtBoxGroup>() : null;
        public bool shouldAim => aimTimer > 0f;
        public string GetDisplayName() => Language.GetString(baseNameToken);

        public event Action onInventoryChanged;
        public static event Action<CharacterBody> onBodyStartGlobal;

        void Awake() => RecalculateStats();

        void Start()
        {
            RecalculateStats();
            onBodyStartGlobal?.Invoke(this);
        }

        void FixedUpdate() => aimTimer -= Time.fixedDeltaTime;

        internal void OnInventoryChanged()
        {
            onInventoryChanged?.Invoke();
            RecalculateStats();
        }

        public void RecalculateStats()
        {
            // Only base values, level growth and R2API's hook feed these stats in this stub. The
            // game's own item and buff effects are not applied here.
            var args = R2API.RecalculateStatsAPI.Collect(this);
            float lvl = level - 1f, oldMax = maxHealth;
            maxHealth = (baseMaxHealth + levelMaxHealth * lvl + args.baseHealthAdd) * (1f + args.healthMultAdd);
            regen = baseRegen + levelRegen * lvl + args.baseRegenAdd;
            armor = baseArmor + levelArmor * lvl + args.armorAdd;
            damage = (baseDamage + levelDamage * lvl + args.baseDamageAdd) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lvl + args.baseAttackSpeedAdd) * (1f + args.attackSpeedMultAdd);
            moveSpeed = args.moveSpeedRootCount > 0 ? 0f
                : (baseMoveSpeed + levelMoveSpeed * lvl + args.baseMoveSpeedAdd) * (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            // Acceleration stays at its base value in this stub. The game scales it by the ratio
            // of moveSpeed to baseMoveSpeed.
            acceleration = baseAcceleration;
            crit = baseCrit + levelCrit * lvl + args.critAdd;
            HealthComponent h = healthComponent;
            if (h && oldMax > 0f && maxHealth > oldMax) h.health += maxHealth - oldMax;
            if (h) h.health = Math.Min(h.health, maxHealth);
        }

        int Index(BuffDef def) => def ? (int)def.buffIndex : -1;
        public int GetBuffCount(BuffDef def) { int i = Index(def); return i >= 0 && i < buffs.Length ? buffs[i] : 0; }
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;

        public void AddBuff(BuffDef def)
        {
            int i = Index(def);
            if (i < 0) return;
            if (buffs.Length <= i) Array.Resize(ref buffs, i + 1);
            if (!def.canStack && buffs[i] > 0) return;
            buffs[i]++;
            Trace.Write($"buff +{def.name} on {name}");
            RecalculateStats();
        }

        public void RemoveBuff(BuffDef def)
        {
            int i = Index(def);
            if (GetBuffCount(def) <= 0) return;
            buffs[i]--;
            Trace.Write($"buff -{def.name} on {name}");
            RecalculateStats();
        }

        public void SetAimTimer(float duration) => aimTimer = Math.Max(aimTimer, duration);
        /// <summary>
        /// This is an empty body in this stub. In the game it widens the crosshair's spread.
        /// </summary>
        public void AddSpreadBloom(float value) { }
        public bool RollCrit() => Util.CheckRoll(crit);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        bool dead;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0f;
        public bool alive => !dead;

        void Start() { if (health <= 0f) health = fullHealth; }

        void FixedUpdate()
        {
            if (dead || !body) return;
            health = Math.Min(fullHealth, health + body.regen * Time.fixedDeltaTime);
            Inventory inv = body.inventory;
            int decay = inv && RoR2Content.Items.HealthDecay ? inv.GetItemCount(RoR2Content.Items.HealthDecay) : 0;
            if (decay > 0)
            {
                health -= fullHealth / decay * Time.fixedDeltaTime;
                if (health <= 0f) Die(new DamageInfo { position = transform.position }, 0f);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (dead || amount <= 0f) return 0f;
            float before = health;
            health = Math.Min(fullHealth, health + amount);
            Trace.Write($"heal {amount:F2} on {name} ({health:F1}/{fullHealth:F1})");
            return health - before;
        }

        public void TakeDamage(DamageInfo info)
        {
            if (dead) return;
            float armor = body ? body.armor : 0f;
            // This stub does not handle shields, barrier or the BypassArmor and NonLethal flags.
            // In the game BypassArmor skips the armor reduction, and NonLethal keeps the hit from
            // killing.
            float dealt = info.damage * (info.crit ? 2f : 1f) * (armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor));
            health -= dealt;
            Trace.Write($"damage {dealt:F2} to {name}{(info.crit ? " (crit)" : "")}{(info.damageType.damageType != 0 ? " [" + info.damageType + "]" : "")} ({Math.Max(0f, health):F1}/{fullHealth:F1})");
            if ((info.damageType.damageType & DamageType.IgniteOnHit) != 0) Trace.Write("ignite " + name);
            GlobalEventManager.Notify(new DamageDealtMessage { victim = gameObject, attacker = info.attacker, damage = dealt, damageType = info.damageType });
            if (health <= 0f) Die(info, dealt);
        }

        void Die(DamageInfo info, float dealt)
        {
            dead = true;
            health = 0f;
            GetComponent<CharacterDeathBehavior>()?.OnDeath();
            GlobalEventManager.Death(new DamageReport(info, this, dealt));
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));

        public void OnDeath()
        {
            EntityStateMachine machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine) machine.SetState(EntityStateCatalog.InstantiateState(ref deathState));
            foreach (EntityStateMachine other in GetComponents<EntityStateMachine>())
                if (other != machine) other.SetState(new Idle());
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Monster;
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent => GetComponentInParent<HealthComponent>();
        public TeamIndex teamIndex => healthComponent && healthComponent.body && healthComponent.body.teamComponent ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox mainHurtBox;
    }

    public class Interactor : MonoBehaviour
    {
        /// <summary>Interacts with a purchasable if it is available and the interactor can afford it.</summary>
        public bool AttemptInteraction(GameObject target)
        {
            // This stub handles only a PurchaseInteraction on the target or on its EntityLocator's
            // entity. The game interacts with any IInteractable.
            PurchaseInteraction p = target.GetComponent<PurchaseInteraction>() ?? target.GetComponent<EntityLocator>()?.entity?.GetComponent<PurchaseInteraction>();
            if (!p || !p.available || !p.CanBeAffordedByInteractor(this))
            {
                Trace.Write($"interact {target.name} by {name}: refused");
                return false;
            }
            Trace.Write($"interact {target.name} by {name}");
            p.OnInteractionBegin(this);
            return true;
        }
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        public event Action onInventoryChanged;

        public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out int n) ? n : 0;
        public int GetItemCount(ItemDef def) => def ? GetItemCount(def.itemIndex) : 0;
        public int GetItemCountPermanent(ItemDef def) => GetItemCount(def);
        public int GetItemCountEffective(ItemIndex index) => GetItemCount(index);

        public void GiveItem(ItemIndex index, int count = 1)
        {
            if (index == ItemIndex.None || count == 0) return;
            items[index] = Math.Max(0, GetItemCount(index) + count);
            Trace.Write($"item {(count > 0 ? "+" : "")}{count} {ItemCatalog.GetItemDef(index)?.name} for {name} ({items[index]})");
            Changed();
        }

        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;
        public void SetEquipmentIndex(EquipmentIndex index) { currentEquipmentIndex = index; Changed(); }

        void Changed()
        {
            onInventoryChanged?.Invoke();
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body) body.OnInventoryChanged();
        }
        public void GiveItem(ItemDef def, int count = 1) { if (def) GiveItem(def.itemIndex, count); }
        public void GiveItemPermanent(ItemIndex index, int count) => GiveItem(index, count);
        public void GiveItemPermanent(ItemDef def, int count) => GiveItem(def, count);
        public void RemoveItemPermanent(ItemDef def, int count) => GiveItem(def, -Math.Min(count, GetItemCount(def)));
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public Loadout loadout = new Loadout();
        public bool playerControlled, isBoss;
        CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject instance = Object.Instantiate(bodyPrefab, position, rotation);
            body = instance.GetComponent<CharacterBody>();
            body.master = this;
            body.isPlayerControlled = playerControlled;
            body.teamComponent.teamIndex = teamIndex;
            loadout.ApplyTo(body);
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            if (instance.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(instance);
            Trace.Write($"spawn {instance.name} at {Trace.F(position)}");
            return body;
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab, summonerBodyObject;
        public Vector3 position;
        public Quaternion rotation;
        public bool ignoreTeamMemberLimit, useAmbientLevel, enablePrintController;

        public CharacterMaster Perform()
        {
            // This stub ignores ignoreTeamMemberLimit, useAmbientLevel and enablePrintController.
            // In the game useAmbientLevel sets the summon's level from the run's ambient level.
            CharacterMaster master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            TeamComponent team = summonerBodyObject ? summonerBodyObject.GetComponent<TeamComponent>() : null;
            if (team) master.teamIndex = team.teamIndex;
            master.SpawnBody(position, rotation);
            return master;
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, moveDirection;
        public float mass = 100f;
        /// <summary>
        /// The ground in this stub is only the plane y = 0, with no colliders. The game's motor
        /// moves against the world's geometry.
        /// </summary>
        public bool isGrounded => transform.position.y <= 0.001f && velocity.y <= 0f;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            // This stub ignores alwaysApply and disableAirControlUntilCollision. In the game the
            // latter removes air control until the body collides with something.
            velocity += force / mass;
            Trace.Write($"force {Trace.F(force)} on {name}");
        }

        public void Jump()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            velocity.y = body ? body.baseJumpPower : 15f;
        }

        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            Vector3 wanted = moveDirection * (body ? body.moveSpeed : 0f);
            var horizontal = new Vector3(velocity.x, 0f, velocity.z);
            horizontal = Vector3.MoveTowards(horizontal, wanted, (body ? body.acceleration : 80f) * dt * (isGrounded ? 1f : 0.25f));
            velocity = new Vector3(horizontal.x, velocity.y + Physics.gravity.y * dt, horizontal.z);
            Vector3 p = transform.position + velocity * dt;
            if (p.y <= 0f) { p.y = 0f; velocity.y = Math.Max(0f, velocity.y); }
            transform.position = p;
        }
    }

    public class RigidbodyMotor : MonoBehaviour
    {
        public Rigidbody rigid;
        public VectorPID forcePID;
    }

    public class VectorPID : MonoBehaviour { }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        Vector3 facing = Vector3.forward;
        public Vector3 forward
        {
            get => facing;
            set { value.y = 0f; if (value.sqrMagnitude > 1e-6f) facing = value.normalized; if (targetTransform) targetTransform.rotation = Quaternion.LookRotation(facing); }
        }

        void Awake() => forward = transform.forward;

        void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (body && body.shouldAim && body.inputBank) forward = body.inputBank.aimDirection;
            else if (moveVector.sqrMagnitude > 1e-6f) forward = moveVector;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState) { wasDown = down; down = newState; }
        }

        public Vector3 moveVector;
        Vector3 aim = Vector3.forward;
        public Vector3 aimDirection { get => aim; set => aim = value.normalized; }
        public Vector3 aimOrigin => GetComponent<CharacterBody>() is CharacterBody b && b ? b.corePosition : transform.position;
        public ButtonState jump, skill1, skill2, skill3, skill4;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class AimAnimator : MonoBehaviour
    {
        public struct AimAngles { public float pitch, yaw; }
        public bool fullYaw, enableAimWeight;
        public float yawRangeMin = -80f, yawRangeMax = 80f, pitchRangeMin = -70f, pitchRangeMax = 70f;
        public AimAngles currentLocalAngles;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CharacterCameraParamsData { public Vector3 idealLocalCameraPos; }
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public struct CameraParamsOverrideHandle { internal int id; public bool isValid => id != 0; }

        public CharacterCameraParamsData currentCameraParamsData = new CharacterCameraParamsData { idealLocalCameraPos = new Vector3(0f, 0f, -10f) };
        static int nextHandle;

        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration)
        {
            // This stub only writes the request to the trace and returns a new handle, so
            // currentCameraParamsData never changes. The game blends the camera toward the
            // override.
            Trace.Write($"camera override on {name}: {Trace.F(request.cameraParamsData.idealLocalCameraPos)} over {transitionDuration}s");
            return new CameraParamsOverrideHandle { id = ++nextHandle };
        }

        public void RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration) =>
            Trace.Write($"camera override removed on {name} over {transitionDuration}s");
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones;
    }

    public class ShakeEmitter : MonoBehaviour { }

    public class EntityLocator : MonoBehaviour
    {
        public GameObject entity;
    }

    public class Highlight : MonoBehaviour
    {
        public enum HighlightColor { interactive, teleporter, pickup }
        public Renderer targetRenderer;
        public float strength;
        public HighlightColor highlightColor;
    }
}
