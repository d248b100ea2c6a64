using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    /// <summary>
    /// One minigun shot. The cycle shortens as the barrel spins up over sustained fire; attack speed raises the
    /// damage instead of the rate. Each shot heats the barrel, and overheated bullets can ignite.
    /// </summary>
    public class AssaultPrimary : BaseSkillState
    {
        /// <summary>
        /// The cycle at full spin. At no spin the gun fires at MinigunMinRate of that rate: 0.05 / 0.25 = 0.2 s, within
        /// BastionController.MinigunSpinGrace, so the spin each shot adds is kept until the next.
        /// </summary>
        public float baseDuration = 0.05f;
        private float duration;

        public float procCoef = 0.75f;
        public float damageCoef = 0.875f; //87.5% damage
        public float heatPerShot = 0.05f;
        private float recoil = 0.6f;
        private float range = 256f;

        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");
        private string muzzleString = "PrimaryMuzzle";
        private bool hasFired;

        public override void OnEnter()
        {
            base.OnEnter();

            BastionController controller = GetComponent<BastionController>();
            float spin = controller ? controller.MinigunSpin : 0f;
            // Attack speed does not enter here; it multiplies the damage in Fire.
            duration = baseDuration / Mathf.Lerp(BastionController.MinigunMinRate, 1f, spin);
            characterBody.SetAimTimer(duration + 0.1f);

            PlayAnimation("Gesture, Override", "AssaultFire");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasFired)
            {
                Fire();
            }

            if (fixedAge > duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        private void Fire()
        {
            hasFired = true;

            Util.PlaySound("BAS10_PlayAssaultShoot", gameObject);
            characterBody.AddSpreadBloom(0.5f);
            EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, muzzleString, false);
            BastionCasings.Eject(characterBody, muzzleString, BastionCasings.Kind.Minigun);

            BastionController controller = GetComponent<BastionController>();
            bool overheated = controller && controller.Overheated;
            if (controller)
            {
                controller.NotifyMinigunFired(duration);
                controller.AddHeat(heatPerShot);
            }

            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                AddRecoil(-1f * recoil, -2f * recoil, -0.5f * recoil, 0.5f * recoil);

                // The ignite chance is in percent and only rolls while the barrel is overheated.
                DamageTypeCombo damageType = DamageTypeCombo.GenericPrimary;
                if (overheated && Util.CheckRoll(BastionConfig.Stat(BastionConfig.igniteChance, 20f)))
                {
                    damageType |= DamageType.IgniteOnHit;
                }

                new BulletAttack
                {
                    bulletCount = 1,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = damageCoef * damageStat * attackSpeedStat,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = damageType,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    maxDistance = range,
                    force = 80f,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = 0f,
                    maxSpread = 1f,
                    isCrit = RollCrit(),
                    owner = gameObject,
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
                }.Fire();
            }
        }
    }
}
