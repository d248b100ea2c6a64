using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	/// <summary>
	/// Leaves the artillery emplacement: removes the artillery skill overrides and the root buff, and restores
	/// the ±80 degree yaw arc before returning to main after Duration seconds.
	/// </summary>
	public class ArtilleryToRecon : BaseSkillState
	{
		public static float Duration = 0.3f;

		public override void OnEnter()
		{
			base.OnEnter();

			GetComponent<BastionController>().TurretDeployed = false;

			PlayAnimation("FullBody, Override", "ArtilleryToRecon");
			Skills.UnsetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);
			characterBody.RemoveBuff(BastionBuffs.turretRootDef);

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

		public override void OnExit()
		{
			base.OnExit();

			// The reverse of ReconToArtillery's OnExit.
			GetModelAnimator().SetLayerWeight(2, 0f);
			GetModelAnimator().SetLayerWeight(9, 1f);
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
