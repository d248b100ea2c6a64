using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using R2API;
using RoR2;
using BastionMod;
using UnityEngine;
using EntityStates.Huntress;
using EntityStates.Commando;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	/// <summary>
	/// Enters turret form: sets the controller flags, applies the turret skill overrides and the
	/// root buff, stores a flat facing, and widens yaw to a full circle.
	/// </summary>
	public class ReconToBombard : BaseSkillState
	{
		//How long the animation will play before returning to main
		public static float baseDuration = 0.65f;

		public override void OnEnter()
		{
			base.OnEnter();

			//Play animation
			GetComponent<BastionController>().TurretDeployed = true;
			GetComponent<BastionController>().HasTransformedThisStage = true;

			PlayAnimation("FullBody, Override", "ReconToBombard");
			PlayAnimation("AimPitch", "PitchControl Bombard");
			PlayAnimation("AimYaw", "YawControl Bombard");

			//Swap skills to Bombard ones

			Modules.Skills.SetStateSkills(outer, skillLocator, GetComponent<BastionController>(), BastionStaticValues.TurretDef, GenericSkill.SkillOverridePriority.Replacement);

			//Apply root
			base.characterBody.AddBuff(BastionBuffs.turretRootDef);

			// Grab the facing direction, flattened onto the ground plane.
			Vector3 facing = characterDirection ? characterDirection.forward : inputBank.aimDirection;
			// Flattening removes the vertical part. If almost nothing is left (squared length
			// 0.001 or less, e.g. facing straight up), transform.forward is used instead.
			facing.y = 0f;
			GetComponent<BastionController>().BombardFacing =
				facing.sqrMagnitude > 0.001f ? facing.normalized : transform.forward;

			// The turret can spin full circle while anchored, instead of the usual half-arc.
			base.GetAimAnimator().fullYaw = true;
			base.GetAimAnimator().yawRangeMin = -180f;
			base.GetAimAnimator().yawRangeMax = 180f;

			Util.PlaySound("BAS10_Transform", base.gameObject);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();

			//Wait until the end of the animation to go back to main
			if (base.fixedAge >= baseDuration)
			{
				outer.SetNextStateToMain();
				return;
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			// Layer 3 is turned on and layer 9 off. BombardToRecon's OnExit reverses this.
			GetModelAnimator().SetLayerWeight(3, 1f);
			GetModelAnimator().SetLayerWeight(9, 0f);
		}

		public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
		{
			// Only a Death-priority state can interrupt this, so the root and the skill swap
			// always finish together.
			return InterruptPriority.Death;
		}
	}
}
