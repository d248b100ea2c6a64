using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Plays a <see cref="BastionEmoteClip"/> on a live Bastion model by writing
    /// the current keyframe pose into live bone transforms after the animator
    /// has finished. Runs with a late execution order so its pose is written
    /// last. When playback stops the pose blends out and the bones are left to
    /// the animator again.
    /// </summary>
    [DefaultExecutionOrder(200)]
    public class BastionEmotePlayer : MonoBehaviour
    {
        /// <summary>
        /// Full fade takes 0.3 s: weight moves by deltaTime / 0.3 per frame, about 0.056 at 60 fps,
        /// so roughly 18 frames.
        /// </summary>
        private const float BlendTime = 0.3f;

        private BastionEmoteClip clip;
        private Transform[] bones;
        private float time;
        private float weight;
        private bool playing;

        public bool isPlaying => playing;

        public void Play(BastionEmoteClip newClip)
        {
            if (newClip == null) return;
            clip = newClip;
            time = 0f;
            playing = true;

            // Bone paths are resolved once per Play, relative to this object; a path that is not
            // found leaves a null entry.
            bones = new Transform[clip.bonePaths.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = transform.Find(clip.bonePaths[i]);
            }
        }

        public void Stop()
        {
            playing = false;
        }

        private void LateUpdate()
        {
            if (clip == null) return;

            // Blend weight eases every frame, including the fade-out after
            // Stop().
            float targetWeight = playing ? 1f : 0f;
            // The same rate applies to fading in and fading out.
            weight = Mathf.MoveTowards(weight, targetWeight, Time.deltaTime / BlendTime);
            if (!playing && weight <= 0f)
            {
                clip = null;
                return;
            }

            // Time advances only while playing, so the fade-out holds the last sampled pose.
            if (playing) time += Time.deltaTime;

            clip.Sample(time, out int frameA, out int frameB, out float lerp);

            int rowCount = bones.Length;
            for (int r = 0; r < rowCount; r++)
            {
                Transform bone = bones[r];
                // Missing bones are skipped, but their row still counts, so indexing stays aligned
                // with the clip.
                if (!bone) continue;

                // Keyframe arrays are frame-major: index = frame * boneCount + bone. With 40
                // bones, frame 3 and bone 5 give index 125.
                int indexA = frameA * rowCount + r;
                int indexB = frameB * rowCount + r;

                Vector3 position = Vector3.LerpUnclamped(clip.positions[indexA], clip.positions[indexB], lerp);
                Quaternion rotation = Quaternion.SlerpUnclamped(clip.rotations[indexA], clip.rotations[indexB], lerp);
                Vector3 scale = Vector3.LerpUnclamped(clip.scales[indexA], clip.scales[indexB], lerp);

                if (weight >= 1f)
                {
                    bone.localPosition = position;
                    bone.localRotation = rotation;
                    bone.localScale = scale;
                }
                else
                {
                    // Below full weight, the bone moves from the animator's pose this frame toward
                    // the clip pose.
                    bone.localPosition = Vector3.Lerp(bone.localPosition, position, weight);
                    bone.localRotation = Quaternion.Slerp(bone.localRotation, rotation, weight);
                    bone.localScale = Vector3.Lerp(bone.localScale, scale, weight);
                }
            }
        }

        /// <summary>
        /// Current world position of an authored perch anchor, or false if
        /// nothing is playing or the current frames have no anchor.
        /// </summary>
        public bool TryGetPerch(out Vector3 position)
        {
            position = Vector3.zero;
            // No perch is reported during the fade-out after Stop().
            if (clip == null || !playing) return false;

            clip.Sample(time, out int frameA, out int frameB, out float lerp);
            if (!clip.hasAnchor[frameA] || !clip.hasAnchor[frameB]) return false;

            position = transform.TransformPoint(
                Vector3.LerpUnclamped(clip.anchorPositions[frameA], clip.anchorPositions[frameB], lerp));
            return true;
        }
    }
}
