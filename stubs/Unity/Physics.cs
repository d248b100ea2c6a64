// Stand-in for UnityEngine's physics: a flat ground at y = 0, colliders treated as spheres, rigidbodies
// that fall, bounce and send OnCollisionEnter, and the ray and overlap queries the mod makes.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }
    public enum CollisionDetectionMode { Discrete, Continuous }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public GameObject gameObject => collider ? collider.gameObject : null;
    }

    public class PhysicMaterial : Object
    {
        public float bounciness, dynamicFriction, staticFriction;
        public PhysicMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        public Vector3 center;
        internal virtual Vector3 LocalExtents => Vector3.zero;
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector3 e = Vector3.Scale(LocalExtents, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), e * 2f);
            }
        }
        /// <summary>The radius of the sphere this collider stands for in queries.</summary>
        internal float Radius { get { Vector3 e = bounds.extents; return Math.Max(e.x, Math.Max(e.y, e.z)); } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 LocalExtents => Vector3.one * radius;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Vector3 LocalExtents
        {
            get
            {
                float h = Math.Max(height * 0.5f, radius);
                return direction == 0 ? new Vector3(h, radius, radius) : direction == 2 ? new Vector3(radius, radius, h) : new Vector3(radius, h, radius);
            }
        }
    }

    /// <summary>The flat ground every scene stands on.</summary>
    sealed class GroundCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public CollisionDetectionMode collisionDetectionMode;
        internal HashSet<Collider> touching = new HashSet<Collider>();

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Velocity changes at once here, with the step length taken from Time.fixedDeltaTime,
            // unlike Unity, where AddForce only queues the force and velocity shows it after the
            // next physics step.
            if (mode == ForceMode.Force) velocity += force / mass * Time.fixedDeltaTime;
            else if (mode == ForceMode.Impulse) velocity += force / mass;
            else if (mode == ForceMode.VelocityChange) velocity += force;
            else velocity += force * Time.fixedDeltaTime;
        }

        internal override Component CloneFor(GameObject go)
        {
            var r = (Rigidbody)base.CloneFor(go);
            r.touching = new HashSet<Collider>();
            return r;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Unity's default gravity is (0, -9.81, 0). This stub starts at -30 on y.
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);
        /// <summary>Layers whose colliders each layer's rigidbodies collide with (the ground always counts).</summary>
        internal static readonly int[] collisionMasks = new int[32];
        /// <summary>
        /// Every layer other than Projectile keeps a zero mask, so its rigidbodies meet only the
        /// ground. In Unity's default collision matrix every layer collides with every other layer.
        /// </summary>
        static Physics() => collisionMasks[Layers.Projectile] = 1 << Layers.EntityPrecise;
        static GameObject ground;

        static Collider Ground
        {
            get
            {
                if (!ground)
                {
                    ground = new GameObject("Ground") { layer = StandIn.Layers.World };
                    ground.AddComponent<GroundCollider>();
                    Object.DontDestroyOnLoad(ground);
                }
                return ground.GetComponent<GroundCollider>();
            }
        }

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction triggers) =>
            Host.SceneObjects().Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.enabled && !(c is GroundCollider) && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            t = 0f;
            float disc = b * b - cc;
            // as in Unity, a ray that starts inside or on a collider does not hit it
            if (cc <= 0f || b > 0f || disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 o = ray.origin, d = ray.direction;
            if ((layerMask & (1 << Layers.World)) != 0 && d.y < -1e-6f && o.y >= 0f)
            {
                float t = -o.y / d.y;
                if (t <= maxDistance) hits.Add(new RaycastHit { point = o + d * t, normal = Vector3.up, distance = t, collider = Ground });
            }
            foreach (Collider c in Colliders(layerMask, QueryTriggerInteraction.UseGlobal))
            {
                Vector3 center = c.bounds.center;
                if (RaySphere(o, d, center, c.Radius, out float t) && t <= maxDistance)
                {
                    Vector3 p = o + d * t;
                    Vector3 n = (p - center).sqrMagnitude > 1e-8f ? (p - center).normalized : -d;
                    hits.Add(new RaycastHit { point = p, normal = n, distance = t, collider = c });
                }
            }
            return hits.ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
            hit = all.OrderBy(h => h.distance).FirstOrDefault();
            return all.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask, QueryTriggerInteraction.UseGlobal)
                .Where(c => (c.bounds.center - position).magnitude <= radius + c.Radius).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            if ((layerMask & (1 << Layers.World)) != 0 && position.y - radius <= 0f) return true;
            return Colliders(layerMask, queryTriggerInteraction).Any(c => (c.bounds.center - position).magnitude <= radius + c.Radius);
        }

        /// <summary>One physics step: rigidbodies move, and meet the ground or the colliders their layer collides with.</summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Host.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
            {
                if (rb.destroyed || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
                Vector3 from = rb.transform.position, to = from + rb.velocity * dt;
                Collider own = rb.GetComponent<Collider>();
                float half = own ? own.bounds.extents.y : 0f, reach = own ? own.Radius : 0f;

                // the earliest contact along the step: the ground, or a collider of a layer this one collides with
                float best = float.MaxValue;
                Collider hitCollider = null;
                Vector3 normal = Vector3.up;
                if (to.y - half <= 0f && rb.velocity.y < 0f)
                {
                    float span = from.y - to.y;
                    best = span > 1e-6f ? Mathf.Clamp01((from.y - half) / span) : 0f;
                    hitCollider = Ground;
                }
                Vector3 step = to - from;
                float len = step.magnitude;
                if (rb.detectCollisions && len > 1e-6f && collisionMasks[rb.gameObject.layer] != 0)
                    foreach (Collider c in Colliders(collisionMasks[rb.gameObject.layer], QueryTriggerInteraction.Ignore))
                    {
                        if (c.transform.root == rb.transform.root || (from - c.bounds.center).magnitude <= c.Radius + reach) continue;
                        if (RaySphere(from, step / len, c.bounds.center, c.Radius + reach, out float t) && t <= len && t / len < best)
                        {
                            best = t / len;
                            hitCollider = c;
                            normal = (from + step * best - c.bounds.center).normalized;
                        }
                    }

                if (hitCollider == null)
                {
                    rb.transform.position = to;
                    rb.touching.Clear();
                    continue;
                }
                Vector3 at = from + step * best;
                if (hitCollider is GroundCollider)
                {
                    at.y = half;
                    float bounce = own && own.sharedMaterial ? own.sharedMaterial.bounciness : 0f;
                    float friction = own && own.sharedMaterial ? own.sharedMaterial.dynamicFriction : 0.6f;
                    rb.velocity = new Vector3(rb.velocity.x * (1f - friction * 0.5f), -rb.velocity.y * bounce, rb.velocity.z * (1f - friction * 0.5f));
                    if (rb.velocity.y < 1f) rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
                }
                rb.transform.position = at;
                // The touching set is emptied only by a step that meets nothing, so
                // OnCollisionEnter fires again for the same collider only after such a step. Unity
                // also sends OnCollisionStay and OnCollisionExit and informs the other collider's
                // object, while this stub messages only the Behaviours on the rigidbody's own
                // object.
                if (rb.detectCollisions && rb.touching.Add(hitCollider))
                {
                    var collision = new Collision { collider = hitCollider, point = at - normal * half, normal = normal };
                    foreach (Behaviour b in rb.GetComponents<Behaviour>()) if (b.isActiveAndEnabled) Host.Send(b, "OnCollisionEnter", collision);
                }
            }
        }
    }
}
