/*
 * Switches a deployed body from the assault turret skills to the artillery skills, leaving the
 * root buff on, then returns to main after Duration seconds; only death can interrupt it.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    /// <summary>
    /// Assault to in-form artillery: clears TurretDeployed and swaps the turret skills for the artillery ones.
    /// Entering artillery this way uses up the banked recon special.
    /// </summary>
    public class AssaultToArtillery : BaseSkillState
    {
        public static float Duration = 0.55f;

        public override void OnEnter()
        {
            base.OnEnter();

            BastionController controller = GetComponent<BastionController>();
            controller.TurretDeployed = false;

            PlayAnimation("FullBody, Override", "AssaultToArtillery");
            // Unsetting first gives the recon utility and special back their banked stock, and the
            // Set call below banks them again, so the bank stays current across the swap.
            Skills.UnsetStateSkills(outer, skillLocator, controller, BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);
            // ArtilleryToRecon sets this layer back to 0 on exit.
            GetModelAnimator().SetLayerWeight(2, 1f);
            Skills.SetStateSkills(outer, skillLocator, controller, BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);

            controller.NotifyInFormArtilleryEntry();

            Util.PlaySound("BAS10_Transform", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
    }
}
