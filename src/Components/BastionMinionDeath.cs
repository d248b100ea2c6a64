/*
 * Death state for a minion that drops under gravity and then blows up. OnEnter turns off the
 * rigidbody motor's PID control, enables gravity, gives a small upward push and switches to
 * continuous collision detection. Once fixedAge reaches half a second, Detonate fires a crit blast
 * of twice the body's damage with a radius of 2, no falloff and no proc, spawns a networked
 * explosion effect and destroys the object.
 */
using EntityStates;
using UnityEngine;
using RoR2;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Extends the base death state, which runs first in each override.
    /// </summary>
    public class BastionMinionDeath : GenericCharacterDeath
    {
        private float forceAmount = 20f;
        private const float killTimer = 0.5f;
        private bool hasDetonated;

        public override void OnEnter()
        {
            base.OnEnter();

            // Only rigidbody-driven minions get this treatment; others just wait for the timer.
            if (rigidbodyMotor)
            {
                rigidbodyMotor.forcePID.enabled = false;
                rigidbodyMotor.rigid.useGravity = true;
                rigidbodyMotor.rigid.AddForce(Vector3.up * forceAmount, ForceMode.Force);
                rigidbodyMotor.rigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Destroy takes effect only after the frame, so later fixed steps of the same frame
            // must not blast again.
            if (base.fixedAge >= killTimer && !hasDetonated)
            {
                hasDetonated = true;
                Detonate();
            }
        }

        private void Detonate()
        {
            BlastAttack blastAttack = new BlastAttack();
            // Example: a body with 12 damage deals a 24 base blast, always as a crit.
            blastAttack.baseDamage = base.characterBody.damage * 2f;
            blastAttack.radius = 2f;
            blastAttack.baseForce = 50f;
            blastAttack.crit = true;
            blastAttack.procCoefficient = 0f;
            blastAttack.attacker = base.gameObject;
            blastAttack.inflictor = base.gameObject;
            blastAttack.damageType = DamageType.Generic;
            blastAttack.damageColorIndex = DamageColorIndex.Bleed;
            // The blast takes the minion's own team, so its teammates are spared.
            blastAttack.teamIndex = base.GetComponent<TeamComponent>().teamIndex;
            blastAttack.falloffModel = BlastAttack.FalloffModel.None;
            blastAttack.position = base.characterBody.corePosition;
            blastAttack.Fire();

            EffectData effectData = new EffectData
            {
                origin = base.characterBody.corePosition,
                scale = 2f
            };
            EffectManager.SpawnEffect(BastionAssets.explosion, effectData, true);

            Destroy(gameObject);
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }

}
