/*
 * A skill state that, when entered, only posts "Unlockable Idle" to chat.
 */
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	internal class UnlockableIdle : BaseSkillState
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Chat.AddMessage("Unlockable Idle");
		}
	}
}
