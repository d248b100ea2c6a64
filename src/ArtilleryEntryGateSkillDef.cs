/*
 * Gates a skill on the Bastion's stored special cooldown: it is ready and executable only once
 * that cooldown reaches zero, on top of the normal SkillDef checks.
 */
using BastionMod.Survivors.Bastion.Components;
using RoR2;
using RoR2.Skills;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Blocks the skill while the stored special cooldown is still running.
    /// </summary>
    public class ArtilleryEntryGateSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            return ArtilleryGateOpen(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && ArtilleryGateOpen(skillSlot);
        }

        private static bool ArtilleryGateOpen(GenericSkill skillSlot)
        {
            var ctrl = skillSlot ? skillSlot.GetComponent<BastionController>() : null;
            // A null slot or a body without a BastionController is never blocked, so the skill
            // then behaves as a plain SkillDef.
            if (!ctrl) return true;
            // A remaining time of exactly zero counts as open.
            return ctrl.GetStoredSpecialCooldownRemaining() <= 0f;
        }
    }
}
