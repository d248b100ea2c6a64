/*
 * Plain holder of SkillDef references with no behaviour: six stance primaries and eleven
 * stance-change skills, which other code fills in and reads.
 */
using RoR2;
using BastionMod.Modules;
using RoR2.Skills;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    // holds the SkillDefs for each stance's primary and each transition
    public class BastionSkills
    {
        public SkillDef reconPrimary;
        public SkillDef reconSniperPrimary;
        public SkillDef assaultPrimary;
        public SkillDef bombardPrimary;
        public SkillDef artilleryPrimary;
        public SkillDef artilleryDronePrimary;

        public SkillDef reconToAssault;
        public SkillDef reconToBombard;
        public SkillDef assaultToRecon;
        public SkillDef bombardToRecon;
        public SkillDef artilleryToAssault;
        public SkillDef artilleryToBombard;

        public SkillDef reconToArtillery;
        /// <summary>
        /// Explicitly null, which matches the default that every other field here already starts
        /// with.
        /// </summary>
        public SkillDef reconToDroneArtillery = null;
        public SkillDef assaultToArtillery;
        public SkillDef bombardToArtillery;
        public SkillDef artilleryToRecon;
    }
}
