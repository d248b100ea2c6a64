using BastionMod.Survivors.Bastion.SkillStates;
using RoR2.Skills;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// The stance skills and the skill sets each stance puts on. TurretDef and ArtilleryDef follow the chosen
    /// utility and special variants.
    /// </summary>
    public static class BastionStaticValues
    {
        public static BastionSkills BastionSkillList;
        public static BastionStateDef TurretDef = new BastionStateDef();
        public static BastionStateDef ArtilleryDef = new BastionStateDef();

        /// <summary>
        /// Bombard when the utility deploys into it (a tank variant counts as the skill it was cloned from),
        /// assault otherwise; the drone capsule when the special is the drone variant.
        /// </summary>
        internal static void FillStateDefs(SkillDef utility, SkillDef special)
        {
            BastionSkills s = BastionSkillList;
            bool bombard = utility == s.reconToBombard
                || (utility && BastionTank.deployStates.TryGetValue(utility, out var state) && state.stateType == typeof(ReconToBombard));
            TurretDef.primary = bombard ? s.bombardPrimary : s.assaultPrimary;
            TurretDef.utility = bombard ? s.bombardToRecon : s.assaultToRecon;
            TurretDef.special = bombard ? s.bombardToArtillery : s.assaultToArtillery;
            ArtilleryDef.utility = bombard ? s.artilleryToBombard : s.artilleryToAssault;
            ArtilleryDef.primary = special == s.reconToDroneArtillery ? s.artilleryDronePrimary : s.artilleryPrimary;
            ArtilleryDef.special = s.artilleryToRecon;
        }
    }
}
