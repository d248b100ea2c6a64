/*
 * Skill state that marks a point with an aim ray and drops a shell onto it from above. OnEnter
 * adds heat and plays the fire animation. The first FixedUpdate casts the aim ray and remembers
 * the nearest hit. Once past half the duration, the authority spawns the shell above that point,
 * and revertDelay seconds later the authority calls OnShotDone to switch state. Subclasses can
 * change the shell and the follow-up state through the two virtual members.
 */
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using UnityEngine;
using EntityStates.Commando.CommandoWeapon;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class ArtilleryDronePrimary : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int useIndex;

        public float baseDuration = 0.5f;
        private float duration;

        public float procCoef = 1f;
        public float damageCoef = 10f;

        public int maxAmmo = 1;

        private float fireTimePercent = 0.5f;
        private float recoil = 1.25f;
        private string muzzleString = "ArtilleryMuzzle";
        private bool hasImpact;
        private bool hasFired;

        public static GameObject tracerEffectPrefab = RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");

        private RaycastHit rayHit;
        public float revertDelay = 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, baseDuration 0.5 at attack speed 2 gives 0.25 s, so the shell fires
            // after 0.125 s and the state ends after 0.625 s, because revertDelay is not scaled by
            // attack speed.
            this.duration = this.baseDuration / this.attackSpeedStat;
            this.PlayAnimation("FullBody, Override", "ArtilleryFire");

            BastionController controller = GetComponent<BastionController>();
            controller.AddHeat(0.25f);

            Util.PlaySound("BAS10_PlayArtilleryShoot", this.gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasFired)
            {
                ShootTracer();
            }
            if (this.fixedAge > this.duration * fireTimePercent && !hasImpact)
            {
                Fire();
            }

            if (this.fixedAge > this.duration * fireTimePercent + revertDelay)
            {
                if (this.isAuthority)
                {
                    OnShotDone();
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interrupts of Death priority can replace this state before OnShotDone runs.
            return InterruptPriority.Death;
        }

        private void ShootTracer()
        {
            this.hasFired = true;

            base.characterBody.AddSpreadBloom(1.5f);

            EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, base.gameObject, muzzleString, false);

            EffectData effectData = new EffectData();
            // The tracer runs from the muzzle to a point 999 units straight above it, a purely
            // visual shot into the sky that ignores the aim direction.
            effectData.origin = GetModelChildLocator().FindChild(muzzleString).position + new Vector3(0f, 999f, 0f);
            effectData.start = GetModelChildLocator().FindChild(muzzleString).position;
            EffectManager.SpawnEffect(tracerEffectPrefab, effectData, true);

            Ray aimRay = base.GetAimRay();

            Transform muzzle = GetModelChildLocator().FindChild(muzzleString);
            if (muzzle)
            {
                // The ray starts at the muzzle when the child is found, and at the normal aim
                // origin otherwise.
                aimRay.origin = muzzle.position;
            }

            rayHit = new RaycastHit();
            // If nothing is hit, the target defaults to 500 units along the aim ray.
            rayHit.point = aimRay.GetPoint(500f);

            RaycastHit[] hits = Physics.RaycastAll(aimRay, 500f, LayerIndex.CommonMasks.bullet);
            float closestHit = float.MaxValue;
            // Keeps the nearest hit and skips colliders that belong to this body's own HurtBoxes.
            // Hits without a HurtBox, such as terrain, still count.
            foreach (var hit in hits)
            {
                if (hit.distance < closestHit)
                {
                    HurtBox hurtBox = hit.collider.GetComponent<HurtBox>();
                    if (hurtBox)
                    {
                        if (hurtBox.healthComponent == base.healthComponent)
                        {
                            continue;
                        }
                    }
                    closestHit = hit.distance;
                    rayHit = hit;
                }
            }
        }

        private void Fire()
        {
            hasImpact = true;

            if (this.isAuthority)
            {
                // Casts straight up from the target point to find a ceiling within 300 units.
                Ray ray = new Ray();
                ray.direction = Vector3.up;
                ray.origin = this.rayHit.point;

                float range = 300;

                RaycastHit hit;
                Physics.Raycast(ray, out hit, range, RoR2.LayerIndex.CommonMasks.bullet);
                // This line also moves rayHit.point up by 300, so destination starts 300 units
                // above the target.
                Vector3 destination = rayHit.point += new Vector3(0, range, 0);

                // When nothing is above, hit keeps its default value and its point is zero. When a
                // ceiling is found, the shell starts 5 units below it instead.
                if (hit.point != Vector3.zero)
                {
                    destination = hit.point - new Vector3(0, 5, 0);
                }

                // The shell points straight down at speed 500, with no force, damage equal to
                // damageCoef times the body's damage (10 times by default) and a crit rolled once
                // here.
                FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                {
                    owner = base.gameObject,
                    damage = this.damageCoef * base.characterBody.damage,
                    force = 0,
                    position = destination,
                    crit = base.characterBody.RollCrit(),
                    rotation = Util.QuaternionSafeLookRotation(Vector3.down),
                    projectilePrefab = ShellPrefab,
                    speedOverride = 500,
                };
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }
        }

        /// <summary>The shell that falls on the target: the support capsule here.</summary>
        protected virtual GameObject ShellPrefab => BastionAssets.droneShell;

        /// <summary>After the capsule, BAS-10 goes back to recon.</summary>
        protected virtual void OnShotDone()
        {
            this.outer.SetNextState(new ArtilleryToRecon());
        }

        public void SetStep(int i)
        {
            // SteppedSkillDef calls this to pass the current step, which is stored in useIndex.
            this.useIndex = i;
        }
    }
}
