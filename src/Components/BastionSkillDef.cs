/*
 * Skill definition that adds animator state and layer name pairs for intro, outro, yaw control and
 * pitch control on top of the base SkillDef fields.
 */
using EntityStates;
using UnityEngine;
using RoR2;
using RoR2.Skills;

namespace BastionMod.Survivors.Bastion.Components
{
    public class BastionSkillDef : SkillDef
    {
        public string IntroAnimationString;
        public string IntroAnimationLayerString;
        public string OutroAnimationString;
        public string OutroAnimationLayerString;
        public string YawControlString;
        public string YawControlLayerString;
        public string PitchControlString;
        public string PitchControlLayerString;
    }

}
