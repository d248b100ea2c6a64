using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// Keeps this object at a fixed world-space offset from an anchor transform.
    /// </summary>
    public class GanymedePerchRider : MonoBehaviour
    {
        /// <summary>The transform to follow.</summary>
        public Transform anchor;

        /// <summary>
        /// Locks the world position onto the anchor every frame, after animation.
        /// </summary>
        void LateUpdate()
        {
            // LateUpdate runs after animation, so this follows the anchor's animated pose. The
            // offset is in world space and does not turn with the anchor.
            if (anchor != null)
                transform.position = anchor.position + worldOffset;
        }

        /// <summary>
        /// World-space offset from the anchor.
        /// </summary>
        public Vector3 worldOffset = new Vector3(0f, 0.1f, 0f);
    }
}
