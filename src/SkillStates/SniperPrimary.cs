/*
 * A slow single-shot sniper primary: one sniper-flagged bullet with no spread, fired on the first
 * FixedUpdate and followed by a cycle that attack speed shortens. Its shot and ready sounds depend
 * on whether the body belongs to the local player. Bloom, muzzle flash and casings show on every
 * copy, while the bullet, the recoil and the return to main happen only with authority.
 */
using BastionMod.Survivors.Bastion.Components;
using BastionMod;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class SniperPrimary : BaseSkillState
    {
        /// <summary>
        /// Fixed at 1.5 s, unlike ShotgunPrimary's config-driven cycle.
        /// </summary>
        public float baseDuration = 1.5f; //Cycle time for the sniper, interruptable

        private float duration = 0.6f;

        //Shoot Attributes
        public float procCoef = 1f;
        private float recoil = 5f;
        public float damageCoef = 3.5f; //350% damage
        private float range = 1024f;

        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        private string muzzleString = "PrimaryMuzzle";
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();

            // At attack speed 1.5 the cycle is 1.5 / 1.5 = 1.0 s, and aiming is held to 1.1 s.
            duration = baseDuration / attackSpeedStat;
			characterBody.SetAimTimer(duration + 0.1f);

			PlayAnimation("Gesture, Override", "Primary");

			// The local player's body gets the custom shot sound; other bodies use the stock MUL-T one.
			Util.PlaySound(BastionSounds.IsLocalPlayers(characterBody) ? "BAS10_PlaySniperShoot" : BastionSounds.SniperShootRemote, base.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The first FixedUpdate fires; later ones only wait out the duration.
            if (!hasFired)
            {
                Fire();
            }

            if (base.fixedAge > duration && base.isAuthority)
            {
                if (hasFired)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        public override void OnExit()
        {
            // The ready cue only plays for the local player's body
            if (BastionSounds.IsLocalPlayers(characterBody))
                Util.PlaySound("BAS10_PlaySniperReady", base.gameObject);

            // The ready cue above plays before base.OnExit, on a normal end as well as an
            // interrupt.
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            return EntityStates.InterruptPriority.PrioritySkill;
        }

        private void Fire()
        {
            // If this is the first shot, we fire, else, we do nothing
            if (!hasFired)
            {
                hasFired = true;

                base.characterBody.AddSpreadBloom(1.5f);

                //Effects
                EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleString, false);

                // Casings
                BastionCasings.Eject(characterBody, muzzleString, BastionCasings.Kind.Sniper);

                if (base.isAuthority)
                {
                    Ray aimRay = base.GetAimRay();
                    // Recoil 5 passes -5 to -10 vertical and -2.5 to 2.5 horizontal, stronger than
                    // Primary's 0.4 and ShotgunPrimary's 3.
                    base.AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);

                    // 3.5 times damageStat with no falloff out to 1024 units; with damageStat 12
                    // one hit deals 42 before crits. sniper = true marks it as a sniper bullet for
                    // BulletAttack. Only colliders in the world layer's collision mask stop it,
                    // whereas Primary stops on its bullet hit mask.
                    BulletAttack shootAttack = new BulletAttack
                    {
                        bulletCount = 1,
                        aimVector = aimRay.direction,
                        origin = aimRay.origin,
                        damage = damageCoef * this.damageStat,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = DamageTypeCombo.GenericPrimary,
                        falloffModel = BulletAttack.FalloffModel.None,
                        maxDistance = range,
                        force = 225f,
                        hitMask = LayerIndex.CommonMasks.bullet,
                        minSpread = 0f,
                        maxSpread = 0f, //Sniper has no spread
                        isCrit = base.RollCrit(),
                        owner = base.gameObject,
                        muzzleName = muzzleString,
                        smartCollision = true,
                        procChainMask = default(ProcChainMask),
                        procCoefficient = procCoef,
                        radius = 0.25f,
                        sniper = true,
                        stopperMask = LayerIndex.world.collisionMask,
                        weapon = null,
                        tracerEffectPrefab = tracerEffectPrefab,
                        spreadPitchScale = 1f,
                        spreadYawScale = 1f,
                        queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                        hitEffectPrefab = FirePistol2.hitEffectPrefab
                    };
                    shootAttack.Fire();
                }
            }
        }
    }
}
