// Stand-in for the game's attacks, projectiles and effects: bullets and blasts really hit bodies on the flat
// ground's world and each is recorded as a trace line; projectiles fly, impact and explode.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }
}

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public LayerMask collisionMask => Physics.collisionMasks[intVal] | (1 << Layers.World);
        public static readonly LayerIndex world = new LayerIndex { intVal = Layers.World };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = Layers.EntityPrecise };
        public static readonly LayerIndex debris = new LayerIndex { intVal = Layers.Debris };
        public static readonly LayerIndex fakeActor = new LayerIndex { intVal = Layers.FakeActor };
        public static class CommonMasks
        {
            public static readonly LayerMask bullet = (1 << Layers.World) | (1 << Layers.EntityPrecise);
        }
    }

    public static class Util
    {
        /// <summary>
        /// Only writes a trace line and returns 1 for every call; no sound is played, unlike the
        /// game, which posts the sound event and returns the id of the playing sound.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            Trace.Write($"sound {soundString} @{Trace.Name(gameObject)}");
            return 1;
        }
        public static bool CheckRoll(float percentChance) => UnityEngine.Random.value * 100f < percentChance;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static NetworkUser LookUpBodyNetworkUser(CharacterBody body) =>
            body ? NetworkUser.readOnlyInstancesList.FirstOrDefault(u => u.master && u.master == body.master) : null;
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public float scale = 1f;
        public Quaternion rotation = Quaternion.identity;
    }

    public class EffectComponent : MonoBehaviour
    {
        public string soundName;
        public bool parentToReferencedTransform;
    }

    public static class EffectManager
    {
        /// <summary>
        /// Writes a trace line and, when the prefab's EffectComponent names a sound, plays it; no
        /// copy of the prefab is instantiated and transmit is ignored, unlike the game, which
        /// spawns the effect object and, when transmit is set, sends it to clients.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            Trace.Write($"effect {Trace.Name(effectPrefab)} at {Trace.F(effectData.origin)} scale {effectData.scale}");
            string sound = effectPrefab ? effectPrefab.GetComponent<EffectComponent>()?.soundName : null;
            if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, effectPrefab);
        }

        /// <summary>
        /// Only writes a trace line: no flash effect is spawned, unlike the game, which creates it
        /// at the named muzzle child.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) =>
            Trace.Write($"muzzleflash {Trace.Name(effectPrefab)} @{Trace.Name(obj)}/{muzzleName}");
    }

    static class Hits
    {
        /// <summary>Damages a health component unless it is the attacker's own or a teammate's.</summary>
        internal static bool Deal(HealthComponent victim, GameObject attacker, DamageInfo info)
        {
            if (!victim || !victim.alive) return false;
            CharacterBody a = attacker ? attacker.GetComponent<CharacterBody>() : null;
            if (a && (a.healthComponent == victim || (a.teamComponent && victim.body.teamComponent && a.teamComponent.teamIndex == victim.body.teamComponent.teamIndex))) return false;
            victim.TakeDamage(info);
            return true;
        }

        internal static TeamIndex TeamOf(GameObject go) => go && go.GetComponent<TeamComponent>() is TeamComponent t && t ? t.teamIndex : TeamIndex.None;
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }
        public uint bulletCount = 1;
        public Vector3 aimVector, origin;
        public float damage, force, maxDistance = 200f, minSpread, maxSpread, procCoefficient = 1f, radius, spreadPitchScale = 1f, spreadYawScale = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public LayerMask hitMask, stopperMask;
        public bool isCrit, smartCollision, sniper;
        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public string muzzleName;
        public ProcChainMask procChainMask;
        public QueryTriggerInteraction queryTriggerInteraction;

        public static float Falloff(FalloffModel model, float distance) =>
            model == FalloffModel.DefaultBullet ? 0.5f + 0.5f * Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, distance))
            : model == FalloffModel.Buckshot ? 0.25f + 0.75f * Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, distance)) : 1f;

        /// <summary>
        /// Each bullet is a thin ray here: radius, smartCollision and the tracer and hit effect
        /// prefabs are not used, unlike the game, which sweeps a sphere when radius is above zero
        /// and spawns tracer and hit effects.
        /// </summary>
        public void Fire()
        {
            Trace.Write($"bullet x{bulletCount} damage {damage:F2}{(isCrit ? " crit" : "")} proc {procCoefficient} spread {minSpread}-{maxSpread} falloff {falloffModel} range {maxDistance} type {damageType}{(sniper ? " sniper" : "")} from {Trace.Name(owner)}/{muzzleName}");
            for (int i = 0; i < bulletCount; i++)
            {
                Vector3 dir = aimVector.normalized;
                if (maxSpread > 0f)
                {
                    float spread = UnityEngine.Random.Range(minSpread, maxSpread), roll = UnityEngine.Random.Range(0f, 360f);
                    Vector3 side = Vector3.Cross(dir, Math.Abs(dir.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                    dir = Quaternion.AngleAxis(roll, dir) * (Quaternion.AngleAxis(spread, side) * dir);
                }
                var struck = new HashSet<HealthComponent>();
                foreach (RaycastHit hit in Physics.RaycastAll(new Ray(origin, dir), maxDistance, hitMask).OrderBy(h => h.distance))
                {
                    HurtBox box = hit.collider.GetComponent<HurtBox>();
                    HealthComponent victim = box ? box.healthComponent : null;
                    if (victim && victim.gameObject != owner && struck.Add(victim))
                    {
                        var info = new DamageInfo { attacker = owner, inflictor = owner, damage = damage * Falloff(falloffModel, hit.distance), crit = isCrit, position = hit.point, force = dir * force, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex };
                        if (!Hits.Deal(victim, owner, info)) continue;
                    }
                    else if (victim) continue;
                    if ((stopperMask & (1 << hit.collider.gameObject.layer)) != 0) break;
                }
            }
        }
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public ProcChainMask procChainMask;

        public Result Fire()
        {
            int hits = 0;
            // Bodies are found by scanning every CharacterBody and measuring from its core
            // position, less its main hurt box radius or 0.5 without one; the game instead finds
            // hurt boxes with a physics sphere overlap.
            var bodies = Object.FindObjectsOfType<CharacterBody>().ToList();
            Trace.Write($"blast at {Trace.F(position)} radius {radius} damage {baseDamage:F2}{(crit ? " crit" : "")} by {Trace.Name(attacker)}");
            foreach (CharacterBody body in bodies)
            {
                Collider box = body.hurtBoxGroup && body.hurtBoxGroup.mainHurtBox ? body.hurtBoxGroup.mainHurtBox.GetComponent<Collider>() : null;
                float distance = Vector3.Distance(body.corePosition, position) - (box ? box.Radius : 0.5f);
                if (radius <= 0f || distance > radius || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body.teamComponent && body.teamComponent.teamIndex == teamIndex) continue;
                float d = Math.Max(0f, distance);
                float scale = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(d / radius)
                    : falloffModel == FalloffModel.SweetSpot ? (d > radius * 0.5f ? 0.25f : 1f) : 1f;
                // No force is put on the damage here, so baseForce is ignored, unlike the game,
                // which pushes each hit body using baseForce.
                var info = new DamageInfo { attacker = attacker, inflictor = inflictor, damage = baseDamage * scale, crit = crit, position = position, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex };
                body.healthComponent.TakeDamage(info);
                hits++;
            }
            return new Result { hitCount = hits };
        }
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();
        /// <summary>The content packs' projectile prefabs; one outside them has no catalog index and is not fired.</summary>
        internal static List<GameObject> catalog = new List<GameObject>();

        public void FireProjectile(FireProjectileInfo info)
        {
            if (!catalog.Contains(info.projectilePrefab)) { Trace.Write($"projectile {info.projectilePrefab.name} has no catalog index: not fired"); return; }
            GameObject p = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController controller = p.GetComponent<ProjectileController>();
            if (controller) controller.owner = info.owner;
            ProjectileDamage damage = p.GetComponent<ProjectileDamage>();
            if (damage) { damage.damage = info.damage; damage.crit = info.crit; damage.force = info.force; }
            ProjectileSimple simple = p.GetComponent<ProjectileSimple>();
            if (simple && info.speedOverride > 0f) simple.desiredForwardSpeed = info.speedOverride;
            Trace.Write($"projectile {info.projectilePrefab.name} from {Trace.F(info.position)} dir {Trace.F(info.rotation * Vector3.forward)} speed {(simple ? simple.desiredForwardSpeed : 0f)} damage {info.damage:F2} by {Trace.Name(info.owner)}");
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public float procCoefficient = 1f;

        void OnCollisionEnter(Collision collision)
        {
            if (owner && collision.collider.transform.root == owner.transform.root) return;
            var info = new ProjectileImpactInfo { collider = collision.collider, estimatedPointOfImpact = collision.point, estimatedImpactNormal = collision.normal };
            foreach (IProjectileImpactBehavior b in GetComponents<IProjectileImpactBehavior>()) b.OnProjectileImpact(info);
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageTypeCombo damageType;
    }

    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        public bool updateAfterFiring;
        float age;

        void Start()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb) rb.velocity = transform.forward * desiredForwardSpeed;
        }

        void FixedUpdate()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (updateAfterFiring && rb) rb.velocity = transform.forward * desiredForwardSpeed;
            age += Time.fixedDeltaTime;
            if (age > lifetime) Destroy(gameObject);
        }
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject explosionEffect;
        bool detonated;

        public void Detonate()
        {
            if (detonated) return;
            detonated = true;
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            GameObject owner = controller ? controller.owner : null;
            new BlastAttack
            {
                attacker = owner,
                inflictor = gameObject,
                teamIndex = Hits.TeamOf(owner),
                position = transform.position,
                radius = blastRadius,
                baseDamage = (damage ? damage.damage : 0f) * blastDamageCoefficient,
                crit = damage && damage.crit,
                procCoefficient = (controller ? controller.procCoefficient : 1f) * blastProcCoefficient,
                falloffModel = falloffModel,
            }.Fire();
            Destroy(gameObject);
        }
    }

    public class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnEnemy = true, detonateOnEnemy = true, destroyOnWorld, timerAfterImpact;
        public float lifetime = 5f, lifetimeAfterImpact;
        float stopwatch;
        bool impacted;

        void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (lifetime > 0f && stopwatch >= lifetime) Detonate();
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            bool enemy = impactInfo.collider && impactInfo.collider.GetComponent<HurtBox>();
            if (enemy ? destroyOnEnemy || detonateOnEnemy : destroyOnWorld)
            {
                if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact }, true);
                Detonate();
            }
            else if (timerAfterImpact && !impacted) lifetime = stopwatch + lifetimeAfterImpact;
            impacted = true;
        }
    }
}
