/*
 * Server-side timing for a sticky grenade: FixedUpdate counts an arming delay, then calls TryStick
 * each step until it latches, then runs the fuse. When the fuse expires it sets detonated, pushes
 * the owner away with a distance falloff and triggers the projectile's explosion. The owner is
 * read from ProjectileController each time it is needed, and the Rigidbody is optional.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using RoR2.Projectile;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Sticky projectile: arms shortly after launch, latches onto whatever it
    /// touches (creature or geometry), then detonates after
    /// <see cref="FuseAfterStick"/> seconds. At the detonation moment the
    /// caster is thrown away from the grenade's position via
    /// <c>CharacterMotor.ApplyForce</c>.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class BastionGrenadeKnockback : MonoBehaviour
    {
        public const float FuseAfterStick = 1f;

        /// <summary>
        /// Seconds of free flight before TryStick starts running, once per fixed step, until
        /// something is latched.
        /// </summary>
        private const float ArmTime = 0.04f;
        private const float StickCheckRadius = 0.45f;

        private float age;
        private bool stuck;
        private float fuseStopwatch;
        private bool detonated;

        private Rigidbody rb;
        private ProjectileController controller;

        /// <summary>
        /// Knockback reaches the owner only within knockRadius of the grenade; Awake replaces
        /// knockForce with the config value when that entry exists.
        /// </summary>
        public float knockRadius = 12f;
        public float knockForce = 8000f;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            controller = GetComponent<ProjectileController>();
            if (BastionConfig.grenadeKnockForce != null)
            {
                knockForce = BastionConfig.grenadeKnockForce.Value;
            }
        }

        private void FixedUpdate()
        {
            // Clients do nothing here, and once detonated is set no further step runs.
            if (!NetworkServer.active || detonated) return;

            if (!stuck)
            {
                age += Time.fixedDeltaTime;
                if (age >= ArmTime)
                {
                    TryStick();
                }
                return;
            }

            fuseStopwatch += Time.fixedDeltaTime;
            if (fuseStopwatch >= FuseAfterStick)
            {
                // Set before the calls so that no later fixed step can apply knockback or explode
                // a second time.
                detonated = true;
                ApplyOwnerKnockback();
                Detonate();
            }
        }

        private void TryStick()
        {
            // Creature contact first.
            Collider[] hits = Physics.OverlapSphere(transform.position, 0.6f, LayerIndex.entityPrecise.mask);
            CharacterBody ownerBody = GetOwnerBody();
            for (int i = 0; i < hits.Length; i++)
            {
                // A collider counts as a creature only with a HurtBox that has a health component;
                // the owner and anything on the owner's team are skipped, and the first other
                // match is used.
                HurtBox hurtBox = hits[i].GetComponent<HurtBox>();
                if (hurtBox && hurtBox.healthComponent)
                {
                    // Never stick to the caster or their own minions.
                    if (ownerBody && (hurtBox.healthComponent == ownerBody.healthComponent
                        || hurtBox.teamIndex == ownerBody.teamComponent.teamIndex))
                    {
                        continue;
                    }
                    StickTo(hurtBox.transform);
                    return;
                }
            }

            // Geometry contact.
            if (Physics.CheckSphere(transform.position, StickCheckRadius, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // A world hit has no ride target, so the grenade just freezes where it is.
                StickTo(null);
            }
        }

        private void StickTo(Transform rideTarget)
        {
            stuck = true;

            // Zeroing velocity, disabling collisions and going kinematic stop physics from moving
            // the grenade once it has latched.
            if (rb)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.detectCollisions = false;
                rb.isKinematic = true;
            }

            if (rideTarget)
            {
                // World position is kept, and parenting makes the grenade ride along with the
                // creature it hit.
                transform.SetParent(rideTarget, true);
            }
        }

        private void Detonate()
        {
            ProjectileImpactExplosion impactExplosion = GetComponent<ProjectileImpactExplosion>();
            if (impactExplosion)
            {
                // When an impact effect is set it replaces the explosion effect; without a
                // ProjectileImpactExplosion the object is just destroyed with no blast.
                if (impactExplosion.impactEffect)
                {
                    impactExplosion.explosionEffect = impactExplosion.impactEffect;
                }
                impactExplosion.Detonate();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private CharacterBody GetOwnerBody()
        {
            GameObject owner = controller ? controller.owner : null;
            if (!owner) return null;
            return owner.GetComponent<CharacterBody>();
        }

        private void ApplyOwnerKnockback()
        {
            CharacterBody ownerBody = GetOwnerBody();
            CharacterMotor motor = ownerBody ? ownerBody.characterMotor : null;
            if (!motor) return;

            Vector3 delta = ownerBody.corePosition - transform.position;
            float distance = delta.magnitude;
            // Beyond knockRadius the owner is not pushed; exactly at the edge falloff is 0 but
            // force is still 40 percent.
            if (distance > knockRadius) return;

            // Example: at 6 units with radius 12, falloff is 0.5, so the scale is 0.4 + 0.3 = 0.7
            // and the force is 8000 × 0.7 = 5600.
            float falloff = 1f - distance / knockRadius;
            // Within 0.1 units the direction is unstable, so straight up is used instead.
            Vector3 direction = distance > 0.1f
                ? delta / distance
                : Vector3.up;
            // Adding 0.6 up and normalizing always gives the push an upward component.
            direction = (direction + Vector3.up * 0.6f).normalized;

            motor.ApplyForce(direction * (knockForce * (0.4f + 0.6f * falloff)), true, false);
        }
    }
}
