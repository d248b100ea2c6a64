/*
 * Switches from the artillery stance to the assault stance as one entity state. On entry it flags
 * the turret as deployed, zeroes animator layer 2, swaps the skill overrides through Skills and
 * plays the transform sound. It returns to main once fixedAge reaches Duration.
 */
using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    /// <summary>
    /// In-form artillery to assault: sets TurretDeployed and swaps the artillery skills for the turret ones.
    /// Only death can interrupt it before Duration ends.
    /// </summary>
    public class ArtilleryToAssault : BaseSkillState
    {
        public static float Duration = 0.55f;

        public override void OnEnter()
        {
            base.OnEnter();

            BastionController controller = GetComponent<BastionController>();
            controller.TurretDeployed = true;

            PlayAnimation("FullBody, Override", "ArtilleryToAssault");
            GetModelAnimator().SetLayerWeight(2, 0f);
            // Unset must come first. It restores the recon stock banked when artillery was
            // entered, and Set then banks that stock again; the reverse order would bank, and
            // later restore, the artillery skills' stock instead.
            Skills.UnsetStateSkills(outer, skillLocator, controller, BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);
            Skills.SetStateSkills(outer, skillLocator, controller, BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);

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
