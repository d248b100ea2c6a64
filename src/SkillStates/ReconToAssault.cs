using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	/// <summary>
	/// Enters the assault emplacement: sets the controller flags, applies the turret skill overrides and the
	/// root buff. Only death can interrupt it before baseDuration ends.
	/// </summary>
	public class ReconToAssault : BaseSkillState
	{
		public static float baseDuration = 0.65f;

		public override void OnEnter()
		{
			base.OnEnter();

			BastionController controller = GetComponent<BastionController>();
			controller.TurretDeployed = true;
			controller.HasTransformedThisStage = true;

			PlayAnimation("FullBody, Override", "ReconToAssault");
			Skills.SetStateSkills(outer, skillLocator, controller, BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);
			characterBody.AddBuff(BastionBuffs.turretRootDef);

			Util.PlaySound("BAS10_Transform", gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= baseDuration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
