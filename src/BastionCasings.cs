/*
 * Spawns short-lived physical shell casings for a character's weapon fire and reuses them from a
 * small pool. Eject checks the settings, skin, muzzle and camera distance, then works out a spawn
 * point and throw velocity from the muzzle, aim and character motion. It takes a casing from
 * TakeCasing and hands it to Casing.Launch. TakeCasing hands out an inactive casing, recycles a
 * live one once the pool is full, or else builds a new object from GetMesh and the shared physic
 * material. Each Casing then runs its own timer and deactivates itself, which frees it for the
 * next ejection.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using BastionMod.Modules;

namespace BastionMod.Survivors.Bastion
{
    // Bastion sheds his spent casings: short scaled cylinders thrown from behind the muzzle
    // that bounce, clink once, and shrink away. Each weapon drops its own kind - brass rifle
    // cases, smaller minigun cases, red shotshells, long sniper cases, and the cannon's big case.
    //
    // Every casing shares one mesh and one physic material; each kind gets its own coloured
    // copy of the hotpoo material.
    internal static class BastionCasings
    {
        /// <summary>
        /// Each value doubles as an index into Specs and materials, so the order here must match
        /// the Specs rows, with exactly one row per value.
        /// </summary>
        internal enum Kind { Rifle, Minigun, Shotgun, Sniper, Cannon }

        // One per weapon.
        private struct Spec { public float radius, length, back; public Color color; public bool big; }

        /// <summary>
        /// radius and length become the casing's local scale on the unit mesh, and back is how far
        /// behind the muzzle it starts. big picks the muzzle-offset direction, the slower throw and
        /// the big clink sound.
        /// </summary>
        private static readonly Color Brass = new Color(0.8f, 0.6f, 0.24f);
        private static readonly Spec[] Specs = {
            new Spec { radius = 0.022f, length = 0.085f, back = 0.45f, color = Brass },                    // rifle
            new Spec { radius = 0.020f, length = 0.075f, back = 0.95f, color = Brass },                    // minigun
            new Spec { radius = 0.030f, length = 0.100f, back = 0.45f, color = new Color(0.62f, 0.10f, 0.08f) }, // riot shell
            new Spec { radius = 0.026f, length = 0.130f, back = 0.45f, color = Brass },                    // sniper
            new Spec { radius = 0.075f, length = 0.300f, back = 1.10f, color = new Color(0.66f, 0.50f, 0.22f), big = true }, // cannon
        };

        /// <summary>
        /// Pool cap: once 96 casings exist, further ejections reuse live ones instead of creating
        /// more objects.
        /// </summary>
        private const int MaxCasings = 96;
        /// <summary>
        /// Seconds a casing lives; the last FadeTime of that is spent shrinking, so with these
        /// values shrinking starts at 3.2 s.
        /// </summary>
        private const float Lifetime = 3.5f;
        private const float FadeTime = 0.3f;
        /// <summary>
        /// Compared squared against the camera offset, so beyond 70 units (4900 squared) no casing
        /// is spawned.
        /// </summary>
        private const float MaxViewDistance = 70f;

        /// <summary>
        /// Every casing created and not yet destroyed; inactive entries are free, active ones are
        /// still in flight.
        /// </summary>
        private static readonly List<Casing> pool = new List<Casing>();
        /// <summary>
        /// Filled lazily by GetMaterial, one slot per Kind.
        /// </summary>
        private static readonly Material[] materials = new Material[5];
        /// <summary>
        /// Round-robin position used only when the pool is full and a live casing has to be
        /// recycled.
        /// </summary>
        private static int recycleCursor;
        private static Mesh mesh;
        private static PhysicMaterial bounce;

        /// <summary>
        /// Spawns at most one casing per call; the caller passes the muzzle's ChildLocator name and
        /// the weapon's kind.
        /// </summary>
        internal static void Eject(CharacterBody body, string muzzleName, Kind kind)
        {
            // An unbound setting counts as off, so calls made before BastionConfig.Init spawn
            // nothing.
            if (!body || Application.isBatchMode || BastionConfig.casings == null || !BastionConfig.casings.Value)
            {
                return;
            }
            if (body.skinIndex == Components.GanymedeFollower.HollowSkinIndex)
            {
                return;
            }

            ModelLocator locator = body.modelLocator;
            Transform model = locator ? locator.modelTransform : null;
            ChildLocator locatorChildren = model ? model.GetComponent<ChildLocator>() : null;
            Transform muzzle = locatorChildren ? locatorChildren.FindChild(muzzleName) : null;
            if (!muzzle)
            {
                return;
            }
            // With no main camera the distance test is skipped and the casing is still spawned.
            Camera camera = Camera.main;
            if (camera && (camera.transform.position - muzzle.position).sqrMagnitude > MaxViewDistance * MaxViewDistance)
            {
                return;
            }

            Spec spec = Specs[(int)kind];
            // The cannon's case goes back along the muzzle's offset from the body; the other
            // weapons use the aim direction.
            Vector3 center = body.corePosition;
            Vector3 back;
            // A body without an input bank also falls back to the muzzle offset.
            if (spec.big || !body.inputBank)
            {
                back = muzzle.position - center;
            }
            else
            {
                back = body.inputBank.aimDirection;
            }
            // A zero vector can't be normalized (a muzzle sitting on the core position, or a zero
            // aim), so the model's forward is used instead.
            if (back.sqrMagnitude < 0.0001f)
            {
                back = model.forward;
            }
            back.Normalize();

            // up × back is horizontal: for back = (0,0,1) it gives (1,0,0). When back is vertical,
            // as when aiming straight up, the cross product vanishes and the model's right is
            // used.
            Vector3 sideways = Vector3.Cross(Vector3.up, back);
            if (sideways.sqrMagnitude < 0.0001f)
            {
                sideways = model.right;
            }
            sideways.Normalize();
            // Throw towards whichever side the muzzle sits on.
            if (Vector3.Dot(muzzle.position - center, sideways) < -0.05f)
            {
                sideways = -sideways;
            }
            // Start behind the muzzle, a little to the side.
            Vector3 start = muzzle.position - back * spec.back + sideways * (spec.radius * 2f);
            // Mostly sideways and up, with some backwards drift; the cannon's cases go slower.
            Vector3 throwDirection = sideways * Random.Range(2f, 3.2f)
                + Vector3.up * Random.Range(1.8f, 3f)
                - back * Random.Range(0f, 0.8f);
            // Scaling to 70% gives the cannon's case 1.4–2.24 sideways and 1.26–2.1 upward speed,
            // against 2–3.2 and 1.8–3 for the others.
            if (spec.big)
            {
                throwDirection *= 0.7f;
            }
            // Inherit his whole velocity.
            if (body.characterMotor)
            {
                // Added after the cannon scaling, so every case keeps the character's full
                // velocity and isn't left behind while he moves.
                throwDirection += body.characterMotor.velocity;
            }

            // Null only when no casing is free, the pool isn't full and the base material isn't
            // loaded yet; the ejection is then dropped.
            Casing casing = TakeCasing();
            if (casing)
            {
                casing.Launch(kind, spec.radius, spec.length, spec.big, GetMaterial(kind), start,
                    Random.rotation, throwDirection);
            }
        }

        /// <summary>
        /// Reuse comes before creation: destroyed entries are pruned first, then any inactive
        /// casing is taken, then a live one is recycled when full, and only then is a new object
        /// built.
        /// </summary>
        private static Casing TakeCasing()
        {
            // Runs backwards so RemoveAt doesn't skip the entry after a removed one; Unity's bool
            // conversion makes destroyed casings test false.
            for (int i = pool.Count - 1; i >= 0; i--)
            {
                if (!pool[i]) { pool.RemoveAt(i); }
            }
            foreach (Casing candidate in pool)
            {
                if (!candidate.gameObject.activeSelf)
                {
                    return candidate;
                }
            }
            // A recycled casing is usually still in flight; Launch resets its age, scale and
            // velocities so it restarts from the new muzzle. With 96 entries the cursor steps 1,
            // 2, … 95, 0, 1.
            if (pool.Count >= MaxCasings)
            {
                recycleCursor = (recycleCursor + 1) % pool.Count;
                return pool[recycleCursor];
            }

            // Checked before anything is created, so a missing material never leaves a half-built
            // object in the pool.
            Material baseMaterial = Materials.hotpoo;
            if (baseMaterial == null)
            {
                return null; // asset bundle not loaded yet
            }
            GameObject holder = new GameObject("BastionCasing")
            {
                layer = LayerIndex.debris.intVal,
            };
            MeshFilter filter = holder.AddComponent<MeshFilter>();
            filter.sharedMesh = GetMesh();
            MeshRenderer renderer = holder.AddComponent<MeshRenderer>();
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Unit radius and height along Y, like the mesh, so the transform's scale sizes
            // collider and mesh together.
            CapsuleCollider collider = holder.AddComponent<CapsuleCollider>();
            collider.direction = 1; // y, matching the mesh and the scaled transform
            collider.radius = 1f;
            collider.height = 1f;
            // Created once and then shared by every casing's collider.
            if (bounce == null)
            {
                bounce = new PhysicMaterial("BastionCasing") { bounciness = 0.35f, dynamicFriction = 0.6f, staticFriction = 0.6f };
            }
            collider.sharedMaterial = bounce;

            // Light and low-drag so the launch velocity carries it. The 40 rad/s cap sits above
            // the spin of under 25 that Launch gives.
            Rigidbody rigidbody = holder.AddComponent<Rigidbody>();
            rigidbody.mass = 0.1f;
            rigidbody.drag = 0.2f;
            rigidbody.angularDrag = 1f;
            rigidbody.maxAngularVelocity = 40f;

            // Bind must come before the first Launch, which uses the renderer and rigidbody. The
            // new object joins the pool active, and Eject launches it straight away.
            Casing behaviour = holder.AddComponent<Casing>();
            behaviour.Bind(renderer, rigidbody);
            pool.Add(behaviour);
            return behaviour;
        }

        /// <summary>
        /// Built on first call and cached: 16 side vertices plus 9 per cap (34 in all) and 32
        /// triangles.
        /// </summary>
        private static Mesh GetMesh()
        {
            if (mesh != null)
            {
                return mesh;
            }
            List<Vector3> vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            // 8-sided cylinder: unit tall (the transform supplies the real length), side quads
            // plus a fan per end cap. Shared by every weapon; only the materials differ.
            const int sides = 8;
            // Vertex 2i is the bottom and 2i+1 the top of spoke i on a unit-radius ring.
            for (int i = 0; i < sides; i++)
            {
                float angle = Mathf.PI * 2f * i / sides;
                float x = Mathf.Cos(angle);
                float z = Mathf.Sin(angle);
                vertices.Add(new Vector3(x, -0.5f, z));
                vertices.Add(new Vector3(x, 0.5f, z));
            }
            for (int i = 0; i < sides; i++)
            {
                int next = (i + 1) % sides;
                // Two triangles per side quad joining spoke i to the next one, with the last spoke
                // wrapping back to spoke 0.
                indices.AddRange(new[] { 2 * i, 2 * i + 1, 2 * next + 1, 2 * i, 2 * next + 1, 2 * next });
            }
            // Caps get their own ring vertices instead of reusing the side ones, so
            // RecalculateNormals gives them flat normals rather than averaging them with the
            // sides.
            for (int cap = 0; cap < 2; cap++)
            {
                float y = cap == 0 ? -0.5f : 0.5f;
                int center = vertices.Count;
                vertices.Add(new Vector3(0f, y, 0f));
                for (int i = 0; i < sides; i++)
                {
                    float angle = Mathf.PI * 2f * i / sides;
                    vertices.Add(new Vector3(Mathf.Cos(angle), y, Mathf.Sin(angle)));
                }
                for (int i = 0; i < sides; i++)
                {
                    indices.AddRange(new[] { center, center + 1 + i, center + 1 + (i + 1) % sides });
                }
            }
            // Make every triangle face outwards regardless of its own winding in the list
            // above, since back faces are culled.
            for (int i = 0; i < indices.Count; i += 3)
            {
                Vector3 a = vertices[indices[i]];
                Vector3 b = vertices[indices[i + 1]];
                Vector3 c = vertices[indices[i + 2]];
                Vector3 faceNormal = Vector3.Cross(b - a, c - a);
                // a+b+c is three times the centroid. The mesh is convex and centred on the origin,
                // so an outward face has a positive dot with it; a negative result means an inward
                // winding, and two indices are swapped.
                Vector3 faceCenter = a + b + c;
                if (Vector3.Dot(faceNormal, faceCenter) < 0f)
                {
                    (indices[i + 1], indices[i + 2]) = (indices[i + 2], indices[i + 1]);
                }
            }

            mesh = new Mesh { name = "BastionCasing" };
            mesh.SetVertices(vertices);
            mesh.SetTriangles(indices, 0);
            // Normals are computed only after the winding pass, so they point outward.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// The first request for each kind copies Materials.hotpoo, tints it with that kind's Specs
        /// colour, zeroes emission power and sets a moderate specular; the copy is then cached.
        /// </summary>
        private static Material GetMaterial(Kind kind)
        {
            Material material = materials[(int)kind];
            if (material == null)
            {
                material = new Material(Materials.hotpoo)
                {
                    name = "matBastionCasing" + kind.ToString(),
                };
                material.SetColor("_Color", Specs[(int)kind].color);
                material.SetFloat("_EmPower", 0f);
                material.SetFloat("_SpecularStrength", 0.6f);
                material.SetFloat("_SpecularExponent", 8f);
                materials[(int)kind] = material;
            }
            return material;
        }

        /// <summary>
        /// TakeCasing creates it and calls Bind once. Eject calls Launch on it each time the casing
        /// is used or recycled.
        /// </summary>
        internal class Casing : MonoBehaviour
        {
            private MeshRenderer meshRenderer;
            private Rigidbody body;
            /// <summary>
            /// Scale at launch, kept so the shrink can be worked out from it each frame.
            /// </summary>
            private Vector3 fullScale;
            private float age;
            private bool big;
            /// <summary>
            /// Set by the first collision of each launch; only that contact can clink.
            /// </summary>
            private bool clinked;

            internal void Bind(MeshRenderer renderer, Rigidbody rigidbody)
            {
                this.meshRenderer = renderer;
                this.body = rigidbody;
            }

            /// <summary>
            /// Resets every per-launch field, so a recycled casing that is still flying starts
            /// fresh.
            /// </summary>
            internal void Launch(Kind kind, float radius, float length, bool isBig, Material material,
                Vector3 position, Quaternion rotation, Vector3 velocity)
            {
                this.big = isBig;
                age = 0f;
                clinked = false;
                fullScale = new Vector3(radius, length, radius);
                transform.SetPositionAndRotation(position, rotation);
                transform.localScale = fullScale;
                this.meshRenderer.sharedMaterial = material;
                gameObject.SetActive(true);
                body.velocity = velocity;
                // Random spin of under 25 rad/s about a random axis.
                body.angularVelocity = Random.insideUnitSphere * 25f;
            }

            /// <summary>
            /// Runs only while active. Deactivating at the end of Lifetime is what marks the casing
            /// free for TakeCasing.
            /// </summary>
            private void Update()
            {
                age += Time.deltaTime;
                if (age >= Lifetime)
                {
                    gameObject.SetActive(false);
                    return;
                }
                // Example: at age 3.35 the scale is fullScale × (0.15 / 0.3), half size, reaching
                // zero at 3.5.
                if (age > Lifetime - FadeTime)
                {
                    // Shrink out rather than fade alpha.
                    transform.localScale = fullScale * ((Lifetime - age) / FadeTime);
                }
            }

            private void OnCollisionEnter(Collision collision)
            {
                if (clinked)
                {
                    return;
                }
                // Set before the sound checks, so a first contact that is muted or rate-limited
                // leaves the casing silent for the rest of its flight.
                clinked = true;
                if (BastionConfig.casingSounds == null || !BastionConfig.casingSounds.Value
                    || Time.time - lastClinkTime < ClinkGap)
                {
                    return;
                }
                // Shared by all casings: at most one clink plays every 0.07 s, so a burst landing
                // together makes a single sound.
                lastClinkTime = Time.time;
                Util.PlaySound(big ? BastionSounds.CasingBig : BastionSounds.CasingSmall,
                    gameObject);
            }
        }
        /// <summary>
        /// Static so the rate limit spans every casing rather than each one separately.
        /// </summary>
        private static float lastClinkTime;
        private const float ClinkGap = 0.07f;
    }
}
