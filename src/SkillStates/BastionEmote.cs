/*
 * Runs an emote as a held entity state. On entry it plays the clip for emoteIndex through the
 * model's BastionEmotePlayer, plays an opening sound for some emotes and pushes a wider camera
 * override. FixedUpdate plays timed sounds on every peer, while only the authority checks input
 * and grounding to end the emote. OnExit stops the player and fades the camera override out.
 * emoteIndex travels over the network as one byte.
 */
using BastionMod.Survivors.Bastion.Components;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace BastionMod.Survivors.Bastion.SkillStates
{
    // Emote state: plays the chosen clip through the BastionEmotePlayer, holds the stance
    // until movement or a skill interrupts it, and eases the camera back.
    public class BastionEmote : BaseState
    {
        public int emoteIndex;
        private BastionEmotePlayer player;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        private float beatTimer;
        private bool slumpSoundPlayed;

        public override void OnEnter()
        {
            base.OnEnter();

            var model = GetModelTransform();
            player = model ? model.GetComponent<BastionEmotePlayer>() : null;
            if (player) player.Play(BastionEmotes.GetClip(emoteIndex));

            if (emoteIndex == BastionEmotes.Rest) Util.PlaySound(BastionSounds.EmoteRest, gameObject);
            else if (emoteIndex == BastionEmotes.Bird || emoteIndex == BastionEmotes.NoBird) Util.PlaySound(BastionSounds.EmoteBird, gameObject);

            // pull the camera back / up for a wider shot, faded in/out
            if (cameraTargetParams)
            {
                var cameraParams = cameraTargetParams.currentCameraParamsData;
                cameraParams.idealLocalCameraPos = new Vector3(0f, 0.5f, -11f);
                cameraHandle = cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
                {
                    cameraParamsData = cameraParams,
                    priority = 1f
                }, 0.6f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The NoBird emote gets a second, one-shot sound once fixedAge passes NoBirdSlumpTime,
            // and slumpSoundPlayed keeps it from repeating each tick.
            if (emoteIndex == BastionEmotes.NoBird && !slumpSoundPlayed && fixedAge >= BastionSounds.NoBirdSlumpTime)
            {
                slumpSoundPlayed = true;
                Util.PlaySound(BastionSounds.EmoteRest, gameObject);
            }

            // footstep sound on each beat of the march
            if (emoteIndex == BastionEmotes.Dance)
            {
                beatTimer -= Time.fixedDeltaTime;
                // beatTimer starts at zero, so the first beat plays on the first tick. Adding the
                // interval instead of resetting keeps the spacing even when a tick overshoots.
                if (beatTimer <= 0f) { beatTimer += BastionSounds.DanceBeatInterval; Util.PlaySound(BastionSounds.EmoteDanceBeat, gameObject); }
            }

            // The sounds above play on every peer, but only the authority decides when the emote
            // ends.
            if (!isAuthority) return;

            // held stance — moving, jumping or any skill ends it
            bool interrupt = characterMotor && !characterMotor.isGrounded;    // knocked up / airborne ends it
            if (inputBank)
                interrupt |= inputBank.moveVector != Vector3.zero || inputBank.jump.down
                          || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down;
            if (interrupt) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (player) player.Stop();

            if (cameraTargetParams && cameraHandle.isValid)
                cameraTargetParams.RemoveParamsOverride(cameraHandle, 0.4f);

            base.OnExit();
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // Cast to a byte, so only indices 0 to 255 survive the trip; a larger value such as
            // 256 arrives as 0.
            writer.Write((byte)emoteIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            emoteIndex = reader.ReadByte();
        }

        /// <summary>
        /// Any priority lets any other state replace the emote.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Any; }
    }
}
