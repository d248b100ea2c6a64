/*
 * A single-shot primary that fires on its first FixedUpdate and returns to main after a short
 * cycle scaled by attack speed. Sound, bloom, muzzle flash and casings run on every copy of the
 * state. Recoil and the BulletAttack itself only run where the body has authority, which is also
 * the only place that ends the state.
 */
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using R2API;
using RoR2;
using BastionMod;
using UnityEngine;
using EntityStates.Huntress;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class Primary : BaseSkillState
    {
		public float baseDuration = 0.2f;

		private float duration = 0.15f;

		//Primary Shoot Attributes
		public float procCoef = 1f;
		private float recoil = 0.4f;
		public float damageCoef = 0.8f; //80% damage
		private float range = 256f;

		public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
		private string muzzleString = "PrimaryMuzzle";
		private bool hasFired;

		public override void OnEnter()
        {
			base.OnEnter();

			// This overwrites the 0.15 initializer: at attack speed 2, 0.2 / 2 = 0.1 s before the
			// state may end.
			duration = baseDuration / attackSpeedStat;
			characterBody.SetAimTimer(0.05f);

			PlayAnimation("Gesture, Override", "Primary");
		}

		public override void FixedUpdate()
        {
			base.FixedUpdate();

			// hasFired makes this run once; Fire checks it again, so a second call would do
			// nothing.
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

				Util.PlaySound("BAS10_PlayReconShoot", base.gameObject);

				// Bloom on shot
				base.characterBody.AddSpreadBloom(1.5f);

				//Effects
				EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleString, false);

				// Casings
				BastionCasings.Eject(characterBody, muzzleString, BastionCasings.Kind.Rifle);

				if (base.isAuthority)
				{
					Ray aimRay = base.GetAimRay();
					// With recoil 0.4 this passes -0.4 to -0.8 vertical and -0.2 to 0.2
					// horizontal.
					base.AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);

					// One bullet with no spread and no falloff, so it deals the full 0.8 times
					// damageStat out to 256 units; with damageStat 12 that is 9.6 per hit before
					// crits.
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
						maxSpread = 0f,
						isCrit = base.RollCrit(),
						owner = base.gameObject,
						muzzleName = muzzleString,
						smartCollision = true,
						procChainMask = default(ProcChainMask),
						procCoefficient = procCoef,
						radius = 0.25f,
						sniper = false,
						stopperMask = LayerIndex.CommonMasks.bullet,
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
