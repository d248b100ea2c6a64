/*
 * A main state that keeps GenericCharacterMain behaviour and, on entry, posts a chat message and
 * plays the Idle gesture.
 */
using EntityStates;
using RoR2;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	internal class UnlockableMain : GenericCharacterMain
	{
		public override void OnEnter()
		{
			base.OnEnter();

			Chat.AddMessage("Main");
			PlayAnimation("Gesture, Override", "Idle");
		}
	}
}
