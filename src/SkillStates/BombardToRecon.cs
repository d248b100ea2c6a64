/*
 * Returns the body from its anchored Bombard mode to Recon over a fixed 0.3 second transition.
 * OnEnter reverses what ReconToBombard set up: it clears TurretDeployed, drops the Turret skill
 * overrides and the root buff, and restores the default aim animators. FixedUpdate then hands
 * control back to the main state once Duration has passed, and the animator layer weights are only
 * swapped back in OnExit.
 */
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	public class BombardToRecon : BaseSkillState
	{

		public static float Duration = 0.3f;

		public override void OnEnter()
		{
			base.OnEnter();

			GetComponent<BastionController>().TurretDeployed = false;

			PlayAnimation("FullBody, Override", "BombardToRecon");
			PlayAnimation("AimPitch", "PitchControl");
			PlayAnimation("AimYaw", "YawControl");

			// Passes the same TurretDef set and Replacement priority that ReconToBombard hands to
			// SetStateSkills.
			Modules.Skills.UnsetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);

			this.characterBody.RemoveBuff(BastionBuffs.turretRootDef); // No root

			base.GetAimAnimator().fullYaw = false; // Reset full yaw in infantry
			base.GetAimAnimator().yawRangeMin = -80; // Stick to the default values
			base.GetAimAnimator().yawRangeMax = 80;

			Util.PlaySound("BAS10_Transform", base.gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			if (base.fixedAge >= Duration)
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			// Mirrors ReconToBombard.OnExit, which sets layer 3 to 1 and layer 9 to 0.
			GetModelAnimator().SetLayerWeight(3, 0f);
			GetModelAnimator().SetLayerWeight(9, 1f);
		}

		/// <summary>
		/// Death priority means ordinary skill or pain interrupts cannot cut the transition short.
		/// </summary>
		public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Death;
		}
	}
}
