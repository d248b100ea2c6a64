using RoR2;
using RoR2.Skills;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    // the skill-group set for the primary/utility/special slot
    public class BastionStateDef
    {
        /// <summary>
        /// Any slot may be null; nothing here checks it.
        /// </summary>
        public SkillDef primary;
        public SkillDef utility;
        public SkillDef special;
    }
}
