/*
 * Reverses ArtilleryToBombard over a fixed 0.55-second transition. It clears the turret flag,
 * drops the turret animation layers, swaps the turret stance skills back for the artillery set and
 * tells BastionController that the artillery form has been entered. Yaw is narrowed from the
 * turret's full circle to 80 degrees either side, and after Duration seconds of fixedAge the state
 * machine returns to main.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    public class BombardToArtillery : BaseSkillState
    {
        public static float Duration = 0.55f;

        public override void OnEnter()
        {
            base.OnEnter();

            GetComponent<BastionController>().TurretDeployed = false;

            PlayAnimation("FullBody, Override", "BombardToArtillery");
            GetModelAnimator().SetLayerWeight(3, 0f);
            GetModelAnimator().SetLayerWeight(8, 0f);
            GetModelAnimator().SetLayerWeight(7, 0f);
            GetModelAnimator().SetLayerWeight(9, 0f);
            // The turret skill overrides come off before the artillery set is applied, mirroring
            // the order used when entering Bombard.
            Skills.UnsetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);
            GetModelAnimator().SetLayerWeight(2, 1f);
            Skills.SetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);

            GetComponent<BastionController>().NotifyInFormArtilleryEntry();

            // limit yaw to 80 degrees either side
            GetAimAnimator().fullYaw = false;
            GetAimAnimator().yawRangeMin = -80f;
            GetAimAnimator().yawRangeMax = 80f;

            Util.PlaySound("BAS10_Transform", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override void OnExit() { base.OnExit(); }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
