using UnityEngine;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    /// <summary>
    /// The artillery shell: the same shot as the support capsule, a shell falling from above on the aimed point
    /// for 1000%, but BAS-10 stays deployed. The skill holds 3 of them.
    /// </summary>
    public class ArtilleryPrimary : ArtilleryDronePrimary
    {
        public ArtilleryPrimary()
        {
            maxAmmo = 3;
        }

        protected override GameObject ShellPrefab => BastionAssets.artilleryShell;

        protected override void OnShotDone()
        {
            outer.SetNextStateToMain();
        }
    }
}
