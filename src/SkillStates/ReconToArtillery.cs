using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	/// <summary>
	/// Enters the artillery emplacement from recon: applies the artillery skill overrides and the root buff.
	/// TurretDeployed stays clear, since artillery is no turret form.
	/// </summary>
	public class ReconToArtillery : BaseSkillState
	{
		public static float baseDuration = 0.65f;

		public override void OnEnter()
		{
			base.OnEnter();

			GetComponent<BastionController>().HasTransformedThisStage = true;

			PlayAnimation("FullBody, Override", "ReconToArtillery");
			Skills.SetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.ArtilleryDef, GenericSkill.SkillOverridePriority.Replacement);
			characterBody.AddBuff(BastionBuffs.turretRootDef);

			Util.PlaySound("BAS10_Transform", gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= baseDuration) outer.SetNextStateToMain();
		}

		public override void OnExit()
		{
			base.OnExit();

			// Layer 2 is the artillery aim; layer 9 goes off as in the other deploys.
			GetModelAnimator().SetLayerWeight(2, 1f);
			GetModelAnimator().SetLayerWeight(9, 0f);
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
