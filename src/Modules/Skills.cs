using BastionMod.Survivors.Bastion.Components;
using BastionMod.Survivors.Bastion.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BastionMod.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Puts a stance's primary, utility and special on as overrides. The recon utility and special share
        /// their slots with the stance skills, so their stock and recharge are banked first.
        /// </summary>
        internal static void SetStateSkills(EntityStateMachine outer, SkillLocator skillLocator, BastionController controller, BastionStateDef stateDef, GenericSkill.SkillOverridePriority priority)
        {
            if (controller)
            {
                controller.UtilityStockStored = skillLocator.utility.stock;
                controller.UtilityStopwatchStored = skillLocator.utility.rechargeStopwatch;
                controller.SpecialStockStored = skillLocator.special.stock;
                controller.SpecialStopwatchStored = skillLocator.special.rechargeStopwatch;
                controller.SkillsCapturedAt = Time.fixedTime;
                controller.StanceSkillsStored = true;
            }
            if (stateDef.primary) skillLocator.primary.SetSkillOverride(skillLocator, stateDef.primary, priority);
            if (stateDef.utility) skillLocator.utility.SetSkillOverride(skillLocator, stateDef.utility, priority);
            if (stateDef.special) skillLocator.special.SetSkillOverride(skillLocator, stateDef.special, priority);
        }

        /// <summary>
        /// Takes a stance's overrides off and gives the recon utility and special back their banked stock, with
        /// the recharge they would have made meanwhile.
        /// </summary>
        internal static void UnsetStateSkills(EntityStateMachine outer, SkillLocator skillLocator, BastionController controller, BastionStateDef stateDef, GenericSkill.SkillOverridePriority priority)
        {
            if (stateDef.primary) skillLocator.primary.UnsetSkillOverride(skillLocator, stateDef.primary, priority);
            if (stateDef.utility) skillLocator.utility.UnsetSkillOverride(skillLocator, stateDef.utility, priority);
            if (stateDef.special) skillLocator.special.UnsetSkillOverride(skillLocator, stateDef.special, priority);
            if (controller && controller.StanceSkillsStored)
            {
                float elapsed = Time.fixedTime - controller.SkillsCapturedAt;
                skillLocator.utility.stock = controller.UtilityStockStored;
                skillLocator.utility.rechargeStopwatch = controller.UtilityStopwatchStored + elapsed;
                skillLocator.special.stock = controller.SpecialStockStored;
                skillLocator.special.rechargeStopwatch = controller.SpecialStopwatchStored + elapsed;
                controller.StanceSkillsStored = false;
            }
        }
    }
}
