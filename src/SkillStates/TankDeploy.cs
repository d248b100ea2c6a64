using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	// Picks the deploy state for the pressed skill and enters it
	public class TankDeploy : BaseSkillState
	{

		public override void OnEnter()
		{
			base.OnEnter();

			SerializableEntityStateType target;

			// When rooted, the pressed slot is ignored. The utility state comes from TurretDef
			// when TurretDeployed is set or the controller is missing, and from ArtilleryDef
			// otherwise.
			if (characterBody.HasBuff(BastionBuffs.turretRootDef))
			{
				// Already rooted: use the utility state of the current mode's skill set.
				var ctrl = GetComponent<BastionController>();
				target = (!ctrl || ctrl.TurretDeployed
					? BastionStaticValues.TurretDef : BastionStaticValues.ArtilleryDef).utility.activationState;
			}
			else
			{
				var skill = activatorSkillSlot ? activatorSkillSlot.skillDef : null;
				// A missing slot, or a skill that has no deploy state, returns to main without
				// deploying.
				if (!skill || !BastionTank.deployStates.TryGetValue(skill, out target))
				{
					outer.SetNextStateToMain();
					return;
				}
			}
			var next = EntityStateCatalog.InstantiateState(ref target);
			// The next state inherits the pressed slot.
			if (next is BaseSkillState b) b.activatorSkillSlot = activatorSkillSlot;
			outer.SetNextState(next);
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Death;
		}
	}
}
