/*
 * A shotgun primary that fires one buckshot volley on its first FixedUpdate and then holds the
 * state for a configurable cycle before returning to main. The fire sound plays on entry and the
 * ready sound on exit, so both play on every copy of the state. Only the authority fires the
 * pellets, applies recoil and ends the state.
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

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class ShotgunPrimary : BaseSkillState
    {
        /// <summary>
        /// Read once per instance when the state is constructed, and falls back to 0.65 s only
        /// while the config entry is null.
        /// </summary>
        public float baseDuration = BastionConfig.shotgunCycle != null ? BastionConfig.shotgunCycle.Value : 0.65f; //Cycle time for the shotgun, interruptable

        private float duration = 0.6f;

        //Shoot Attributes
        public float procCoef = 0.5f;
        private float recoil = 3f;
        public float damageCoef = 0.6f; //60% damage per pellet
        private float range = 64f; //short range
        private uint bulletCount = 16; // 16 pellets, 16 * 0.6 = 9.6 damage

        // Spread is 0f, 1.6f

        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        private string muzzleString = "PrimaryMuzzle";
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();

            // At attack speed 1.3 the default cycle becomes 0.65 / 1.3 = 0.5 s, and aiming is then
            // held 0.1 s past that.
            duration = baseDuration / attackSpeedStat;
			characterBody.SetAimTimer(duration + 0.1f);

            PlayAnimation("Gesture, Override", "Primary");

            Util.PlaySound("BAS10_ShotgunShoot", base.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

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
			// Played before base.OnExit and on any exit, including an interrupt by a PrioritySkill
			// or higher state.
			Util.PlaySound("BAS10_ShotgunReady", base.gameObject);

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
                BastionCasings.Eject(characterBody, muzzleString, BastionCasings.Kind.Shotgun);

                if (base.isAuthority)
                {
                    Ray aimRay = base.GetAimRay();
                    // Recoil 3 gives -3 to -6 vertical and -1.5 to 1.5 horizontal, far stronger
                    // than Primary's 0.4.
                    base.AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);

                    // All 16 pellets share one crit roll, since RollCrit is called once for the
                    // whole attack. Each pellet deals 0.6 times damageStat, reduced with distance
                    // by Buckshot falloff, and carries a 0.5 proc coefficient. Only colliders in
                    // the world mask stop a pellet.
                    BulletAttack shootAttack = new BulletAttack
                    {
                        bulletCount = bulletCount,
                        aimVector = aimRay.direction,
                        origin = aimRay.origin,
                        damage = damageCoef * this.damageStat,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = DamageTypeCombo.GenericPrimary,
                        falloffModel = BulletAttack.FalloffModel.Buckshot,
                        maxDistance = range,
                        force = 15f,
                        hitMask = LayerIndex.CommonMasks.bullet,
                        minSpread = 0f,
                        maxSpread = 1.6f,
                        isCrit = base.RollCrit(),
                        owner = base.gameObject,
                        muzzleName = muzzleString,
                        smartCollision = true,
                        procChainMask = default(ProcChainMask),
                        procCoefficient = procCoef,
                        radius = 0.25f,
                        sniper = false,
                        stopperMask = LayerIndex.world.mask,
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
