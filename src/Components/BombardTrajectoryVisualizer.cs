/*
 * Shows the local player, while the bombard primary is equipped, a line tracing where the shell
 * would fly. Each Update clamps the aim into the bombard arc and finds the first non-self surface
 * along it from a lifted muzzle. It then steps a simulated flight at fixed speed from the muzzle
 * toward that point, adding gravity only when the shell prefab uses it. The line stops at the
 * first non-self impact. The muzzle transform and the gravity probe are resolved once and reused.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BastionMod.Survivors.Bastion.Components
{
    public class BombardTrajectoryVisualizer : MonoBehaviour
    {
        private CharacterBody body = null;
        private LineRenderer line;
        /// <summary>
        /// Holds up to 16 hits for the aim ray; any hits beyond that are dropped.
        /// </summary>
        private readonly RaycastHit[] raycastBuffer = new RaycastHit[16];

        // Launch speed of the shell and the step used to simulate its flight.
        private const float shellSpeed = 200f;
        /// <summary>
        /// At 200 units per second, each 0.04 s step moves the shell 8 units.
        /// </summary>
        private const float simStep = 0.04f;
        private const float simMaxTime = 3f;

        // Height above the muzzle the arc starts from.
        private const float muzzleLift = 0.75f;

        private bool shellUsesGravity;
        /// <summary>
        /// Set once ProbeShellPhysics has run, so the prefab is inspected only one time.
        /// </summary>
        private bool probed;

        private BastionController controller;

        private Transform cachedMuzzle;
        /// <summary>
        /// Point buffer reused across frames.
        /// </summary>
        private Vector3[] pointsBuffer;

        private void Start()
        {
            body = GetComponent<CharacterBody>();
            controller = GetComponent<BastionController>();

            GameObject lineObj = new GameObject("BombardTrajectoryLine");
            lineObj.transform.SetParent(transform, false);
            line = lineObj.AddComponent<LineRenderer>();
            line.startWidth = 0.4f;
            line.endWidth = 0.15f;
            line.useWorldSpace = true;

            // The material is loaded synchronously. If it is null, the line keeps its default
            // material.
            Material mat = Addressables.LoadAssetAsync<Material>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common_VFX.matLaserPointerBeam_mat).WaitForCompletion();
            if (mat != null)
                line.material = mat;

            line.startColor = new Color(1f, 0.75f, 0.2f, 1f);
            line.endColor = new Color(1f, 0.45f, 0f, 0.6f);

            // Hidden until Update confirms the bombard mode.
            line.enabled = false;
        }

        private bool IsLocalPlayerInBombard()
        {
            if (!body || !body.skillLocator || !body.skillLocator.primary) return false;
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            // Only the first local user's own body shows the line, so other players' Bastions draw
            // nothing.
            if (localUser == null || localUser.cachedBody != body) return false;
            return body.skillLocator.primary.skillDef == BastionStaticValues.BastionSkillList?.bombardPrimary;
        }

        private void ProbeShellPhysics()
        {
            // Marked as probed before the null check, so a missing prefab leaves gravity off
            // without retrying.
            probed = true;
            shellUsesGravity = false;

            GameObject shell = BastionAssets.bombardShell;
            if (shell == null) return;

            Rigidbody rigidbody = shell.GetComponent<Rigidbody>();
            // Gravity applies only when the prefab's Rigidbody uses it and ProjectileSimple does
            // not keep updating after firing.
            RoR2.Projectile.ProjectileSimple simple = shell.GetComponent<RoR2.Projectile.ProjectileSimple>();

            // A shell that keeps steering after firing is not simulated with gravity.
            shellUsesGravity = rigidbody && rigidbody.useGravity &&
                               !(simple && simple.updateAfterFiring);
        }

        private void Update()
        {
            if (line == null) return;

            // Hides the line whenever the mode or the owner no longer matches.
            if (!IsLocalPlayerInBombard())
            {
                line.enabled = false;
                return;
            }

            if (!probed) ProbeShellPhysics();

            Vector3 direction = body.inputBank.aimDirection;
            // Without a BastionController, the raw aim direction is used.
            if (controller != null)
                direction = BastionController.ClampToBombardArc(direction, controller.BombardFacing);

            Ray view = new Ray(body.inputBank.aimOrigin, direction);

            // The lookup repeats each frame until some muzzle is found.
            if (!cachedMuzzle)
            {
                ModelLocator modelLocator = body.modelLocator;
                ChildLocator childLocator = modelLocator && modelLocator.modelTransform ? modelLocator.modelTransform.GetComponent<ChildLocator>() : null;
                if (childLocator)
                {
                    cachedMuzzle = childLocator.FindChild("BombardMuzzle");
                    // Fallback order: BombardMuzzle, then CannonMuzzle, then TurretMuzzle.
                    if (!cachedMuzzle) cachedMuzzle = childLocator.FindChild("CannonMuzzle");
                    if (!cachedMuzzle) cachedMuzzle = childLocator.FindChild("TurretMuzzle");
                }
            }

            // With no muzzle found, the aim origin is used, still lifted by 0.75.
            Vector3 muzzle = (cachedMuzzle ? cachedMuzzle.position : view.origin) + Vector3.up * muzzleLift;

            // Where the shell is aimed: the first thing the ray from the muzzle along
            // the clamped aim finds, ignoring the Bastion's own body. Nothing in the
            // way means the far point along the ray.
            Ray fromMuzzle = new Ray(muzzle, view.direction);
            Vector3 target = fromMuzzle.GetPoint(1000f);
            // RaycastNonAlloc returns hits in no set order, which is why the loop below keeps the
            // nearest.
            int hits = Physics.RaycastNonAlloc(fromMuzzle, raycastBuffer, 1000f, LayerIndex.CommonMasks.bullet);
            float nearest = float.MaxValue;
            for (int i = 0; i < hits; i++)
            {
                RaycastHit hit = raycastBuffer[i];
                // Skips hits no closer than the best found so far.
                if (hit.distance >= nearest) continue;

                RoR2.HurtBox hurtBox = hit.collider.GetComponent<RoR2.HurtBox>();
                // Hits on the Bastion's own hurtboxes are ignored.
                if (hurtBox && body && hurtBox.healthComponent == body.healthComponent) continue;

                nearest = hit.distance;
                target = hit.point;
            }

            Vector3 along = target - muzzle;
            // A target within 2 units (squared length ≤ 4) gives no usable direction, so the aim
            // direction is kept.
            Vector3 launch = along.sqrMagnitude > 4f ? along.normalized : view.direction;
            Vector3 velocity = launch * shellSpeed;
            Vector3 origin = muzzle;

            // The start point plus up to 74 steps gives at most 75 points, about 2.96 s of flight.
            int segments = 75;

            if (pointsBuffer == null || pointsBuffer.Length != segments)
                pointsBuffer = new Vector3[segments];
            Vector3[] points = pointsBuffer;
            int pointCount = 0;

            points[pointCount++] = origin;
            for (int i = 1; i < segments; i++)
            {
                // Velocity is updated before position in each step.
                if (shellUsesGravity) velocity += Physics.gravity * simStep;

                // Each step moves by exactly one step's worth of velocity.
                Vector3 next = origin + velocity * simStep;

                // The arc stops at the first thing it strikes other than the
                // Bastion's own body.
                if (Physics.Raycast(origin, velocity.normalized, out RaycastHit impact,
                        (next - origin).magnitude, LayerIndex.CommonMasks.bullet))
                {
                    RoR2.HurtBox overlap = impact.collider.GetComponent<RoR2.HurtBox>();
                    // A segment that first meets the Bastion's own body keeps going, as though
                    // nothing was hit.
                    bool sparedSelf = overlap && body && overlap.healthComponent == body.healthComponent;

                    if (!sparedSelf)
                    {
                        // The impact point replaces the step's end point and ends the arc.
                        points[pointCount++] = impact.point;
                        break;
                    }
                }

                origin = next;
                points[pointCount++] = origin;
            }

            // Only the points actually filled are drawn.
            line.positionCount = pointCount;
            for (int i = 0; i < pointCount; i++)
                line.SetPosition(i, points[i]);

            line.enabled = true;
        }

        private void OnDestroy()
        {
            // The line lives on a child object, so it is removed together with this component.
            if (line != null) Destroy(line.gameObject);
        }
    }
}
