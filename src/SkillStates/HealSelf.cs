/*
 * Heals the body in fixed ticks while the secondary key is held, and shows the heal ring child and
 * plays its sound and effect on entry. FixedUpdate both applies the ticks and decides when to
 * leave. BeginExit starts a short outro once, and the state returns to main when that outro ends,
 * while ticks keep landing until then.
 */
using BastionMod.Survivors.Bastion.Components;
using BastionMod;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.SkillStates
{
	// It's a healing ring - it's not that deep
    public class HealSelf : BaseSkillState
    {
        public float minDuration = 0.5f;
        public float maximumDuration = 6f;
        public float healAmount;
        public float healStopWatch;
        public float healInterval = 0.125f;

		// Delay after releasing the key, so the closing animation can play
		public float outroClock = 0.15f;
		public float outroTime;

        public bool canExit;

		// Chaos: allow holding the key forever
		private bool harvyMode = BastionConfig.harvyMode.Value;

		private ChildLocator childLoc;

		// Flat heal, level scaling, percent max health healing
		private const float baseHealAmount = 10f;
		private const float healPerLevel = 10f;
		private const float percentHealthPerHeal = 0.05f;

		public override void OnEnter()
        {
            base.OnEnter();

			childLoc = GetModelChildLocator();

			// The amount is a per-second rate that is then scaled by the interval. At level 1 with
			// 110 full health: (10 + 10 + 5.5) * 0.125 = 3.19 per tick, at eight ticks a second,
			// which is 25.5 per second.
			healAmount = baseHealAmount + ((float)characterBody.level * healPerLevel);
			healAmount += healthComponent.fullHealth * percentHealthPerHeal;

			healAmount *= healInterval; // Interval modification

			SetHealRingActive(true);
			PlayAnimation("HealRing", "Activate");
			Util.PlaySound("BAS10_PlayHeal", gameObject);

			if (BastionAssets.healVFX != null)
			{
				EffectData stationEffect = new EffectData
				{
					scale = 1f,
					origin = base.characterBody.corePosition
				};
				EffectManager.SpawnEffect(BastionAssets.healVFX, stationEffect, true);
			}
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // healStopWatch starts at 0, so the first tick lands on the first FixedUpdate, and
            // each tick schedules the next one healInterval later.
            if (base.fixedAge >= healStopWatch)
            {
                healStopWatch = base.fixedAge + healInterval;
                healthComponent.Heal(healAmount, default(ProcChainMask), true);
            }

			if (!harvyMode && base.fixedAge >= maximumDuration)
				BeginExit();

			// The key release is only looked at once minDuration has passed.
			if (base.fixedAge >= minDuration && inputBank.skill2.justReleased)
				BeginExit();

			if (base.fixedAge >= outroTime && canExit)
				outer.SetNextStateToMain();
				
        }

		private void BeginExit()
		{
			// This guard keeps the Deactivate clip, the stop sound and outroTime from being
			// restarted when exit conditions are met again on later frames.
			if (!canExit)
			{
				PlayAnimation("HealRing", "Deactivate");
				outroTime = fixedAge + outroClock;
				Util.PlaySound("Stop_emergency_drone_heal_loop", gameObject);
			}

			canExit = true;

		}

		private void SetHealRingActive(bool active)
		{
			if (!childLoc)
				childLoc = GetModelChildLocator();

			Transform healRing = childLoc ? childLoc.FindChild("healring") : null;
			if (healRing)
			{
				healRing.gameObject.SetActive(active);
			}
		}

		public override void OnExit()
        {
			base.OnExit();
			// Runs on every exit, interrupts included, so the ring is hidden whenever the state
			// ends.
			SetHealRingActive(false);
        }

		public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Pain;
		}
    }
}
