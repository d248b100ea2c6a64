// Stand-in for the game's entity states, state machines and skills: states with next/interrupt state and
// interrupt priority, main states, skill checks, stock and recharge, overrides, families and stepped skills.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; set; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub, unlike the game, where it is true only where this client has
        /// network authority over the object, so every authority-only branch in these states always
        /// runs.
        /// </summary>
        public bool isAuthority => true;
        protected CharacterBody characterBody => GetComponent<CharacterBody>();
        protected HealthComponent healthComponent => GetComponent<HealthComponent>();
        protected SkillLocator skillLocator => GetComponent<SkillLocator>();
        protected InputBankTest inputBank => GetComponent<InputBankTest>();
        protected CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        protected CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        protected RigidbodyMotor rigidbodyMotor => GetComponent<RigidbodyMotor>();
        protected ModelLocator modelLocator => GetComponent<ModelLocator>();
        protected CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        protected TeamComponent teamComponent => GetComponent<TeamComponent>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        protected T GetComponent<T>() => outer ? outer.GetComponent<T>() : default;
        protected static void Destroy(Object obj) => Object.Destroy(obj);
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected AimAnimator GetAimAnimator() => GetModelTransform()?.GetComponent<AimAnimator>();
        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(transform.position, transform.forward);
        protected void PlayAnimation(string layerName, string animationStateName)
        {
            Animator a = GetModelAnimator();
            if (a) a.PlayInFixedTime(animationStateName, a.GetLayerIndex(layerName), 0f);
        }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }
        protected bool RollCrit() => characterBody && characterBody.RollCrit();
        /// <summary>
        /// Does nothing in this stub, while the game's version passes the recoil on to the camera,
        /// so states that call it give no camera kick here.
        /// </summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
        protected bool IsKeyDownAuthority()
        {
            if (!activatorSkillSlot || !skillLocator || !inputBank) return false;
            GenericSkill s = activatorSkillSlot;
            SkillLocator l = skillLocator;
            return s == l.primary ? inputBank.skill1.down : s == l.secondary ? inputBank.skill2.down
                : s == l.utility ? inputBank.skill3.down : s == l.special && inputBank.skill4.down;
        }
    }

    public class Idle : EntityState { }

    /// <summary>Walks the body by its input and fires the skills whose keys are down.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || !inputBank) return;
            if (characterMotor) characterMotor.moveDirection = inputBank.moveVector;
            if (characterDirection) characterDirection.moveVector = inputBank.moveVector;
            if (inputBank.jump.justPressed && characterMotor && characterMotor.isGrounded) characterMotor.Jump();
            SkillLocator l = skillLocator;
            if (!l) return;
            Handle(l.primary, inputBank.skill1);
            Handle(l.secondary, inputBank.skill2);
            Handle(l.utility, inputBank.skill3);
            Handle(l.special, inputBank.skill4);
        }

        static void Handle(GenericSkill slot, InputBankTest.ButtonState button)
        {
            if (slot && slot.skillDef && button.down && (!slot.skillDef.mustKeyPress || button.justPressed)) slot.ExecuteIfReady();
        }
    }

    /// <summary>Stops the body and removes it after a while.</summary>
    public class GenericCharacterDeath : BaseState
    {
        protected Transform cachedModelTransform;
        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = GetModelTransform();
            StandIn.Trace.Write("death " + gameObject.name);
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= 2f) Destroy(gameObject);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>Holds a throwable while its key is held, then throws it along the aim.</summary>
    public class AimThrowableBase : BaseSkillState
    {
        protected float maxDistance, rayRadius, baseMinimumDuration, damageCoefficient, projectileBaseSpeed;
        protected GameObject arcVisualizerPrefab, endpointVisualizerPrefab, projectilePrefab;
        protected bool setFuse;
        protected string originOverrideString;
        GameObject arcVisualizer;
        float minimumDuration;

        public override void OnEnter()
        {
            base.OnEnter();
            minimumDuration = baseMinimumDuration / attackSpeedStat;
            var simple = projectilePrefab ? projectilePrefab.GetComponent<RoR2.Projectile.ProjectileSimple>() : null;
            if (simple) projectileBaseSpeed = simple.desiredForwardSpeed;
            if (arcVisualizerPrefab) arcVisualizer = Object.Instantiate(arcVisualizerPrefab);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || IsKeyDownAuthority() || fixedAge < minimumDuration) return;
            Ray aim = GetAimRay();
            RoR2.Projectile.ProjectileManager.instance.FireProjectile(new RoR2.Projectile.FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                owner = gameObject,
                position = aim.origin,
                rotation = Util.QuaternionSafeLookRotation(aim.direction),
                damage = damageCoefficient * damageStat,
                crit = RollCrit(),
                speedOverride = projectileBaseSpeed,
            });
            OnProjectileFiredLocal();
            outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (arcVisualizer) Destroy(arcVisualizer);
            base.OnExit();
        }

        public virtual void OnProjectileFiredLocal() { }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab;
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseState
    {
        public static GameObject muzzleEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MuzzleFlashes/MuzzleflashBarrage");
        public static GameObject hitEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/HitsparkCommando");
    }
}

namespace RoR2
{
    using EntityStates;

    public static class EntityStateCatalog
    {
        public static EntityState InstantiateState(ref SerializableEntityStateType type) =>
            type.stateType != null ? (EntityState)Activator.CreateInstance(type.stateType) : null;
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType = new SerializableEntityStateType(typeof(Idle));
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state { get; private set; }
        EntityState nextState;

        void Start()
        {
            if (state == null) SetState(EntityStateCatalog.InstantiateState(ref initialStateType));
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        void OnDestroy() => state?.OnExit();

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(ref mainStateType));

        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state)?.GetMinimumInterruptPriority() <= priority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState() => nextState != null;
        public bool IsInMainState() => state != null && state.GetType() == mainStateType.stateType;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        internal int step;
        readonly List<(object source, SkillDef skill, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        public int maxStock => skillDef ? skillDef.GetMaxStock(this) : 0;
        /// <summary>
        /// Uses the base interval alone, unlike the game, which scales it by the body's cooldown
        /// reductions, so every recharge here takes the full base time.
        /// </summary>
        public float finalRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        void Awake()
        {
            if (!baseSkill && skillFamily) SetBaseSkill(skillFamily.defaultSkillDef);
        }

        void FixedUpdate() => skillDef?.OnFixedUpdate(this);

        public void SetBaseSkill(SkillDef skill)
        {
            baseSkill = skill;
            Refresh();
        }

        public void SetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            if (overrides.Any(o => o.source == source && o.skill == skill && o.priority == priority)) return;
            overrides.Add((source, skill, priority));
            Refresh();
        }

        public void UnsetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skill == skill && o.priority == priority);
            Refresh();
        }

        /// <summary>The highest-priority override (the latest among equals), else the base skill; a new skill starts over.</summary>
        void Refresh()
        {
            SkillDef wanted = overrides.Count > 0
                ? overrides.Select((o, i) => (o, i)).OrderBy(x => x.o.priority).ThenBy(x => x.i).Last().o.skill
                : baseSkill;
            if (wanted == skillDef) return;
            skillDef = wanted;
            step = 0;
            rechargeStopwatch = 0f;
            if (skillDef) stock = skillDef.fullRestockOnAssign ? maxStock : Math.Min(stock, maxStock);
        }

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void DeductStock(int count)
        {
            stock = Math.Max(0, stock - count);
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            if (finalRechargeInterval > 0f && rechargeStopwatch >= finalRechargeInterval && skillDef.rechargeStock > 0)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
            }
        }
    }
}

namespace RoR2.Skills
{
    using EntityStates;

    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, isCombatSkill = true, mustKeyPress;
        public int skillIndex = -1;

        public virtual int GetMaxStock(GenericSkill skillSlot) => baseMaxStock;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            skillSlot.DeductStock(stockToConsume);
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(ref activationState);
            if (state is BaseSkillState b) b.activatorSkillSlot = skillSlot;
            return state;
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot) => skillSlot.RunRecharge(Time.fixedDeltaTime);
    }

    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public int stepCount = 2;

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(skillSlot.step);
            skillSlot.step = (skillSlot.step + 1) % Math.Max(1, stepCount);
            return state;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public int catalogIndex = -1;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }
}
