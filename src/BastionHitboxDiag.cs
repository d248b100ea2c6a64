using RoR2;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    /// <summary>
    /// Hitbox placement and diagnostics.
    ///
    /// The main hurtbox transform (enemyAimPoint) is moved to the vertical center of the visible
    /// model. A CapsuleCollider (direction=Y, fixed world radius) is centered on the same
    /// measured point and sized to the visible height. The body's core transform is placed at
    /// the same height.
    ///
    /// Runs on CharacterBody.onBodyStartGlobal.
    /// </summary>
    internal static class BastionHitboxDiag
    {
        // Collider, aim point and core transform all derive from the same measured point.
        private const float TargetWorldRadius = 0.6f;
        private const string CoreTransformName = "BastionCoreTransform";

        // ---- hook-once guard ----
        private static bool hooked;
        private static bool logged;

        public static void Init()
        {
            // Repeated Init calls must not subscribe the handler twice.
            if (hooked) return;
            hooked = true;
            CharacterBody.onBodyStartGlobal += OnBodyStart;
        }

        private static void OnBodyStart(CharacterBody body)
        {
            // Cheap bodyIndex gate first (Bastion only).
            if (!body || body.bodyIndex != BastionPlugin.bodyIndex) return;

            HurtBoxGroup group = body.hurtBoxGroup;
            HurtBox main = group ? group.mainHurtBox : null;
            CapsuleCollider col = main ? main.GetComponent<CapsuleCollider>() : null;
            if (!col)
            {
                if (!logged)
                {
                    logged = true;
                    Log.Warning("[BAS10_HITBOX] main hurtbox has no CapsuleCollider — cannot resize.");
                }
                return;
            }

            Transform t = col.transform;
            Bounds before = col.bounds;
            // Captured before any change so the log can show before and after.
            string beforeAim = F(t.position);

            // ---- measure the visible model ----
            Bounds visible;
            bool hasVisible = TryComputeVisibleBounds(body, out visible);

            // Lossy world scale at placement time, to derive an even-scale radius.
            float horizontalScale = Mathf.Max(t.lossyScale.x, t.lossyScale.z);
            // The radius below works the same way. At a lossy scale of 2 it becomes 0.3 local,
            // which is 0.6 world, and the 0.0001 floor blocks division by zero.
            col.direction = 1; // CapsuleCollider.Direction.Y — upright capsule

            // Fixed world radius, with the lossy scale divided out.
            col.radius = TargetWorldRadius / Mathf.Max(0.0001f, horizontalScale);

            // ---- placement: only the height of the hurtbox transform moves to the visible center.
            if (hasVisible)
            {
                Vector3 tp = t.position;
                tp.y = visible.center.y;
                t.position = tp;

                // Persistent localPosition anchor, so other per-frame writers cannot move the hurtbox.
                HurtboxAnchor anchor = t.GetComponent<HurtboxAnchor>();
                if (anchor == null) anchor = t.gameObject.AddComponent<HurtboxAnchor>();
                // The anchor stores the local position after the world move, so LateUpdate keeps
                // the hurtbox at this height relative to its parent.
                anchor.anchoredLocalPosition = t.localPosition;

                // Collider center local to the final (anchored) transform.
                col.center = t.InverseTransformPoint(visible.center);

                // Height driven by the measured visible-mesh height, parent scale divided out.
                col.height = visible.size.y / Mathf.Max(0.0001f, t.lossyScale.y);
            }

            string coreBefore = body.coreTransform != null
                ? body.coreTransform.name + "@" + F(body.corePosition)
                : "(null->transform.position)";

            // ---- core transform at the same height ----
            if (hasVisible)
            {
                Transform core = body.coreTransform;
                // Only the transform this class created, found by name, is reused; any other core
                // transform is replaced rather than moved.
                if (core == null || core.name != CoreTransformName)
                {
                    core = new GameObject(CoreTransformName).transform;
                    core.SetParent(body.transform, false);
                    body.coreTransform = core;
                }
                // Example: body at y=10 and visible center at y=11.1 give a local y of 1.1 at unit
                // body scale.
                core.localPosition = new Vector3(0f, visible.center.y - body.transform.position.y, 0f);
            }
            else if (body.coreTransform != null && body.coreTransform.name != CoreTransformName)
            {
                body.coreTransform = null;
            }

            // The logged flag is shared with the missing-collider warning, so only the first
            // Bastion body that gets this far is logged, and at most once.
            if (!logged)
            {
                logged = true;
                Log.Warning("[BAS10_HITBOX] foot=" + F(body.transform.position) + " core=" + F(body.corePosition));
                Log.Warning("[BAS10_HITBOX] visibleMesh " +
                    (hasVisible ? "worldBounds c=" + F(visible.center) + " size=" + F(visible.size) : "(no renderers found)"));
                Log.Warning("[BAS10_HITBOX] hurtbox BEFORE worldBounds c=" + F(before.center) + " size=" + F(before.size));
                Log.Warning("[BAS10_HITBOX] hurtbox AFTER  worldBounds c=" + F(col.bounds.center) + " size=" + F(col.bounds.size) +
                    " | local center=" + F(col.center) + " h=" + col.height.ToString("F3") + " r=" + col.radius.ToString("F3") +
                    " lossyScale=" + F(t.lossyScale));
                Log.Warning("[BAS10_HITBOX] enemyAimPoint(hurtbox transform) BEFORE " + beforeAim + " -> AFTER " + F(t.position));
                Log.Warning("[BAS10_HITBOX] corePosition BEFORE " + coreBefore + " -> AFTER " + F(body.corePosition));

                RoR2.CharacterDeathBehavior deathBehavior = body.GetComponent<CharacterDeathBehavior>();
                RoR2.ModelLocator modelLocator = body.modelLocator;
                Transform modelTransform = modelLocator ? modelLocator.modelTransform : null;
                RoR2.RagdollController rag = modelTransform ? modelTransform.GetComponent<RoR2.RagdollController>() : null;
                // -1 means there is no ragdoll or no bone array.
                int boneCount = (rag && rag.bones != null) ? rag.bones.Length : -1;
                string deathStateTarget = (deathBehavior != null && deathBehavior.deathState.stateType != null) ? deathBehavior.deathState.stateType.FullName : "(none)";
                Log.Warning("[BAS10_DEATH] ragdollController=" + ((bool)rag).ToString() + " boneCount=" + boneCount.ToString() + " deathState=" + deathStateTarget);
            }
        }

        /// <summary>
        /// Measure the visible mesh bounds under body.modelLocator.modelTransform.
        /// Also sets updateWhenOffscreen on every skinned renderer.
        /// </summary>
        private static bool TryComputeVisibleBounds(CharacterBody body, out Bounds bounds)
        {
            bounds = default(Bounds);
            ModelLocator ml = body.modelLocator;
            Transform modelRoot = ml ? ml.modelTransform : null;
            if (!modelRoot) return false;

            bool found = false;
            foreach (Renderer r in modelRoot.GetComponentsInChildren<Renderer>())
            {
                // Only mesh renderers participate.
                if (!(r is SkinnedMeshRenderer) && !(r is MeshRenderer)) continue;

                SkinnedMeshRenderer smr = r as SkinnedMeshRenderer;
                if (smr != null) smr.updateWhenOffscreen = true;

                // The first renderer seeds the bounds; encapsulating into the default value would
                // pull the world origin into the box.
                if (!found) { bounds = r.bounds; found = true; }
                else       { bounds.Encapsulate(r.bounds); }
            }
            // False when no mesh renderer exists, and bounds then stays default.
            return found;
        }

        private static string F(Vector3 v)
        {
            return "(" + v.x.ToString("F3") + "," + v.y.ToString("F3") + "," + v.z.ToString("F3") + ")";
        }
    }

    /// <summary>
    /// Re-pins the hurtbox transform's local position every LateUpdate, so other per-frame
    /// writers cannot move it off the anchored point.
    /// </summary>
    internal class HurtboxAnchor : MonoBehaviour
    {
        public Vector3 anchoredLocalPosition;

        void LateUpdate()
        {
            transform.localPosition = anchoredLocalPosition;
        }
    }
}
