/*
 * Fires a single Bombard cannon shell, then returns to the main state once the attack-speed-scaled
 * duration has passed. OnEnter finds a muzzle, caches its lifted position and adds heat to
 * BastionController. The first FixedUpdate calls Fire, which plays effects on every peer. On the
 * authority only, Fire clamps the aim to BombardFacing, raycasts for the nearest hit that is not
 * its own body and launches the shell toward it.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using BastionMod.Modules;
using UnityEngine;
using BastionMod.Survivors.Bastion.Components;
using RoR2.Projectile;
using UnityEngine.AddressableAssets;
using R2API.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    // Bombard primary: fires a cannon shell toward what the crosshair hits
    public class BombardPrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int useIndex;
        public float baseDuration = 0.75f;
        public float procCoef = 1f;
        public float damageCoef = 3.25f;
        public int maxAmmo = 5;

        private float duration;
        private bool hasFired;
        private float recoil = 1.25f;

        private string muzzleString = "BombardMuzzle";

        private Vector3 cachedFirePosition;
        private bool hasCachedFirePosition;

        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");

        public override void OnEnter()
        {
            base.OnEnter();

            // For example, 0.75 seconds at attack speed 1.5 gives 0.5 seconds.
            this.duration = this.baseDuration / this.attackSpeedStat;

            Transform muzzleTransform = GetModelChildLocator().FindChild(muzzleString);
            // Muzzle lookup falls back from BombardMuzzle to CannonMuzzle to TurretMuzzle. If none
            // is found, Fire lifts the aim ray origin instead.
            if (!muzzleTransform)
                muzzleTransform = GetModelChildLocator().FindChild("CannonMuzzle");
            if (!muzzleTransform)
                muzzleTransform = GetModelChildLocator().FindChild("TurretMuzzle");

            if (muzzleTransform)
            {
                this.cachedFirePosition = muzzleTransform.position + Vector3.up * BastionController.BombardMuzzleLift;
                this.hasCachedFirePosition = true;
            }

            PlayAnimation("FullBody, Override", "BombardFire");
            // Each entry into the state adds 0.25 heat.
            base.GetComponent<BastionController>().AddHeat(0.25f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasFired)
            {
                Fire();
            }

            // Fire has always run by this check, since it is called earlier in the same tick, and
            // only the authority ends the state.
            if (base.fixedAge > this.duration && base.isAuthority && hasFired)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }

        private void Fire()
        {
            hasFired = true;
            Util.PlaySound("BAS10_PlayBombardShoot", gameObject);

            BastionCasings.Eject(characterBody, muzzleString, BastionCasings.Kind.Cannon);

            EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleString, false);

            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                BastionController bastion = base.GetComponent<BastionController>();
                if (bastion)
                {
                    // clamp the shot to the arc around the facing captured on entering Bombard
                    aimRay.direction = BastionController.ClampToBombardArc(aimRay.direction, bastion.BombardFacing);
                }

                AddRecoil(-1f * this.recoil, -2f * this.recoil, -0.5f * this.recoil, 0.5f * this.recoil);

                Vector3 fireOrigin = hasCachedFirePosition ? cachedFirePosition : aimRay.origin + Vector3.up * BastionController.BombardMuzzleLift;
                Ray shotRay = new Ray(fireOrigin, aimRay.direction);

                // aim at the nearest hit along the ray, skipping our own hurtboxes
                Vector3 impactPoint = shotRay.GetPoint(1000f);

                // RaycastAll returns hits in no set order, so the loop keeps the smallest distance
                // seen and skips colliders whose HurtBox belongs to this body's own
                // HealthComponent. With no valid hit, the point stays 1000 units out.
                RaycastHit[] hits = Physics.RaycastAll(shotRay, 1000f, LayerIndex.CommonMasks.bullet);
                float closest = float.MaxValue;
                foreach (RaycastHit hit in hits)
                {
                    if (hit.distance >= closest) continue;

                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    if (hurtBox && hurtBox.healthComponent == base.healthComponent) continue;

                    closest = hit.distance;
                    impactPoint = hit.point;
                }

                Vector3 fireDirection = impactPoint - fireOrigin;
                // If the hit is 2 units or closer (squared length at most 4), the clamped aim
                // direction is used instead of pointing at it. A hit 1.5 units away gives 2.25 and
                // falls back.
                fireDirection = fireDirection.sqrMagnitude > 4f ? fireDirection.normalized : aimRay.direction;

                // Damage is 3.25 times body damage, for example 39 at 12 base damage.
                // speedOverride sets the shell to 200, and force is zero.
                FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                {
                    owner = base.gameObject,
                    damage = damageCoef * base.characterBody.damage,
                    force = 0f,
                    position = fireOrigin,
                    crit = base.characterBody.RollCrit(),
                    rotation = Util.QuaternionSafeLookRotation(fireDirection),
                    projectilePrefab = BastionAssets.bombardShell,
                    speedOverride = 200f
                };

                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }
        }

        /// <summary>
        /// Called by SteppedSkillDef through IStepSetter to pass the current step in, which is
        /// stored in useIndex.
        /// </summary>
        public void SetStep(int i)
        {
            useIndex = i;
        }
    }
}
