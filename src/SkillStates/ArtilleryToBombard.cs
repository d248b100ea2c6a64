/*
 * Moves the character from the Artillery stance into the Bombard turret stance over a fixed
 * 0.55-second transition. On entry it marks the turret as deployed on BastionController and swaps
 * the animation layers and the stance skills from the artillery set to the turret set. It also
 * records a flat facing that BombardPrimary later clamps its shots to, and opens the aim animator
 * to full yaw.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class ArtilleryToBombard : BaseSkillState
    {
        public static float Duration = 0.55f;

        public override void OnEnter()
        {
            base.OnEnter();

            GetComponent<BastionController>().TurretDeployed = true;

            PlayAnimation("FullBody, Override", "ArtilleryToBombard");
            GetModelAnimator().SetLayerWeight(2, 0f);
            GetModelAnimator().SetLayerWeight(9, 0f);
            Skills.UnsetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);

            PlayAnimation("AimPitch", "PitchControl Bombard");
            PlayAnimation("AimYaw", "YawControl Bombard");
            GetModelAnimator().SetLayerWeight(3, 1f);
            GetModelAnimator().SetLayerWeight(8, 1f);
            GetModelAnimator().SetLayerWeight(7, 1f);

            Skills.SetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);

            // capture the facing that Bombard shots are clamped to
            Vector3 dir = characterDirection ? characterDirection.forward : inputBank.aimDirection;
            dir.y = 0f;
            // Flattening can zero the vector. Aiming straight up gives (0,1,0), which becomes
            // (0,0,0). Below 0.001 squared length, the transform's forward is used instead.
            GetComponent<BastionController>().BombardFacing = dir.sqrMagnitude > 0.001f ? dir.normalized : transform.forward;

            GetAimAnimator().fullYaw = true;
            GetAimAnimator().yawRangeMin = -180f;
            GetAimAnimator().yawRangeMax = 180f;

            Util.PlaySound("BAS10_Transform", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override void OnExit() { base.OnExit(); }

        /// <summary>
        /// Death priority means only death can cut the transition short before Duration elapses.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
