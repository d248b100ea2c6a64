using System.Collections.Generic;
using RoR2;
using BastionMod;
using BepInEx.Configuration;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Hides the stowed renderers while the skeleton's Head bone is collapsed
    /// (its Y scale noticeably smaller than its X scale), and shows them
    /// again otherwise.
    /// </summary>
    public class BastionPurgeStow : MonoBehaviour
    {
        public SkinnedMeshRenderer skeleton;

        // The skeleton's Head bone, whose scale drives the stow.
        private Transform head;

        // Renderers switched off while the head is collapsed.
        public List<Renderer> stowed = new List<Renderer>();

        private void Start()
        {
            if (!skeleton)
            {
                return;
            }
            // Only the first bone named Head is used. Without one, LateUpdate does nothing and
            // renderers keep their state.
            foreach (Transform b in skeleton.bones)
            {
                if (b && b.name == "Head") { head = b; break; }
            }
        }

        // After the animator has written this frame's pose.
        private void LateUpdate()
        {
            if (!head)
            {
                return;
            }
            Vector3 s = head.localScale;
            // Collapsed means Y is below 80% of X: with X at 1, Y at 0.79 hides the renderers and
            // 0.8 shows them.
            bool collapsed = s.y < s.x * 0.8f;
            for (int i = 0; i < stowed.Count; i++)
            {
                // Null entries are skipped, and the flag is written only when it changes.
                if (stowed[i] && stowed[i].forceRenderingOff != collapsed)
                {
                    stowed[i].forceRenderingOff = collapsed;
                }
            }
        }
    }
}
