using BastionMod.Modules;
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	/// <summary>
	/// Leaves the assault emplacement: clears TurretDeployed, removes the turret skill overrides and the root
	/// buff, then returns to main after Duration seconds.
	/// </summary>
	public class AssaultToRecon : BaseSkillState
	{
		public static float Duration = 0.3f;

		public override void OnEnter()
		{
			base.OnEnter();

			GetComponent<BastionController>().TurretDeployed = false;

			PlayAnimation("FullBody, Override", "AssaultToRecon");
			Skills.UnsetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);
			characterBody.RemoveBuff(BastionBuffs.turretRootDef);

			Util.PlaySound("BAS10_Transform", gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (fixedAge >= Duration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
