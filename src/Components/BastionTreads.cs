/*
 * Draws an animated tank-track belt on Bastion's model and grows it in or out with the body's Tank
 * form. Build runs once, through AddTo. It reads a gzipped embedded model, creates one GameObject
 * per bone under a "TankTreads" holder, and makes a skinned mesh in which every vertex follows a
 * single bone. Each LateUpdate drives a spring for the grow amount and scales the rear legs and
 * ankles against it. It then turns the body's forward motion and yaw into distance travelled per
 * side. That distance slides the lugs around the belt outline from PathPoint and spins the wheels.
 * The tread loop sound starts and stops with recent movement.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BastionMod.Survivors.Bastion.Components
{
    /// <summary>
    /// The rolling belt drawn across the two track wheels when Bastion is in Tank form.
    ///
    /// The belt is built from an embedded model. Every vertex is bound fully to one bone:
    /// a root per side, the wheels under it that turn with the distance travelled, and the
    /// lugs that are moved along the belt's outline by the same distance.
    ///
    /// The treads live under the CharacterModel's transform and grow in and out with a
    /// spring while the rear legs and ankles shrink away.
    /// </summary>
    public class BastionTreads : MonoBehaviour
    {
        /// <summary>
        /// UV corners given in turn to the vertices of each triangle of the wire variant.
        /// </summary>
        private static readonly Vector2[] wireCorners = new Vector2[]
        {
            new Vector2(0.0104f, 0.0080f),          // lower-left
            new Vector2(0.0104f, 0.9886f),          // upper-left
            new Vector2(0.9891f, 0.9886f),          // upper-right
        };

        /// <summary>
        /// Assigned last in Build, so LateUpdate stays idle on a component whose build did not
        /// finish.
        /// </summary>
        public SkinnedMeshRenderer treadRenderer;

        public Transform[] roots;
        /// <summary>
        /// Offset per side that is added to every PathPoint result so the lugs land on the modelled
        /// belt. It is fixed from the first lug read for that side.
        /// </summary>
        public Vector3[] beltCentre;
        public Transform[] wheels;
        /// <summary>
        /// Divides the distance travelled to give each wheel's spin angle in radians.
        /// </summary>
        public float[] wheelRadius;
        /// <summary>
        /// Each entry is 0 or 1 and indexes both roots and travelled.
        /// </summary>
        public int[] wheelSide;
        public Transform[] lugs;
        /// <summary>
        /// Starting distance of each lug around the circuit. The file stores it in the same float
        /// slot that wheels use for their radius.
        /// </summary>
        public float[] lugDistance;
        public int[] lugSide;
        public Transform[] stilts;
        public Transform[] feet;
        /// <summary>
        /// True while the legs are scaled down, so that one more pass restores them after the
        /// treads vanish.
        /// </summary>
        bool stiltsHidden;

        /// <summary>
        /// Belt outline: two straights of length 2 × halfLength, joined by half-circles of this
        /// radius.
        /// </summary>
        public float radius;
        public float halfLength;

        /// <summary>
        /// Accumulated belt distance per side. It is never wrapped here, because PathPoint wraps it
        /// with Mathf.Repeat.
        /// </summary>
        readonly float[] travelled = new float[2];

        CharacterModel characterModel;
        /// <summary>
        /// Spring position, 0 when hidden and 1 when fully shown. Because the spring is underdamped
        /// it can briefly overshoot 1.
        /// </summary>
        float grow;
        float growVelocity;
        Vector3 lastPosition;
        Vector3 lastForward;
        /// <summary>
        /// False on the first visible frame, so no stale position is turned into travel.
        /// </summary>
        bool hasLast;

        /// <summary>
        /// Engine sound state. The sound runs while the body is in Tank form and has moved
        /// or turned within the last moment.
        /// </summary>
        bool rolling;
        /// <summary>
        /// Seconds since the last frame that counted as moving.
        /// </summary>
        float stillTime;

        /// <summary>
        /// Static and shared by every instance. Only the first successful Build creates it.
        /// </summary>
        private static Mesh treadMesh;
        private static Mesh treadWireMesh;

        /// <summary>
        /// Returns null until a Build has created the meshes.
        /// </summary>
        internal static Mesh GetMesh(bool wire) => wire ? treadWireMesh : treadMesh;

        /// <summary>
        /// Wraps Build so that a bad resource or stream is logged and yields null instead of
        /// throwing. A missing resource also yields null, but without a log.
        /// </summary>
        internal static SkinnedMeshRenderer AddTo(CharacterModel model, SkinnedMeshRenderer body)
        {
            try
            {
                return Build(model, body);
            }
            catch (Exception e)
            {
                Log.Error("Tank form: could not build the treads — " + e);
                return null;
            }
        }

        /// <summary>
        /// Bone records must list each side's root before that side's wheels and lugs, because
        /// children look up roots[side]. A side value above 1 throws and is caught in AddTo.
        /// </summary>
        private static SkinnedMeshRenderer Build(CharacterModel model, SkinnedMeshRenderer body)
        {
            using (Stream s = typeof(BastionTreads).Assembly.GetManifestResourceStream("BastionMod.Skins.treads.bin"))
            {
                if (s == null) return null;
                using (GZipStream z = new GZipStream(s, CompressionMode.Decompress))
                using (MemoryStream m = new MemoryStream())
                {
                    z.CopyTo(m);
                    m.Position = 0;
                    using (BinaryReader r = new BinaryReader(m))
                    {
                        // ReadChars(4) uses BinaryReader's default UTF-8 decoding for the magic
                        // tag.
                        if (new string(r.ReadChars(4)) != "BTR1") throw new InvalidDataException("bad tread model header");

                        BastionTreads script = model.gameObject.AddComponent<BastionTreads>();
                        // radius and halfLength are set before any bone is read, because the first
                        // lug calls PathPoint.
                        script.radius = r.ReadSingle();
                        script.halfLength = r.ReadSingle();
                        int boneCount = r.ReadInt32();

                        Transform all = new GameObject("TankTreads").transform;
                        all.SetParent(model.transform, false);
                        all.gameObject.layer = body.gameObject.layer;

                        Transform[] boneArray = new Transform[boneCount];
                        Vector3[] boneRest = new Vector3[boneCount];
                        script.roots = new Transform[2];
                        script.beltCentre = new Vector3[2];
                        bool[] beltSet = new bool[2];

                        List<Transform> wheelList = new List<Transform>();
                        List<float> wheelRadiusList = new List<float>();
                        List<int> wheelSideList = new List<int>();
                        List<Transform> lugList = new List<Transform>();
                        List<float> lugDistanceList = new List<float>();
                        List<int> lugSideList = new List<int>();

                        for (int i = 0; i < boneCount; i++)
                        {
                            int kind = r.ReadByte();
                            int side = r.ReadByte();
                            Vector3 offset = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                            float boneRadius = r.ReadSingle();

                            // Kind 0 is a root, 1 a wheel, and any other value a lug.
                            string prefix = kind == 0 ? "TreadRoot" : (kind == 1 ? "TreadWheel" : "TreadLug");
                            Transform t = new GameObject(prefix + side).transform;
                            t.gameObject.layer = body.gameObject.layer;
                            if (kind == 0)
                            {
                                t.SetParent(all, false);
                                script.roots[side] = t;
                                // The root's local position is set at the end of this iteration,
                                // so later children can read it when computing their rest
                                // position.
                                boneRest[i] = offset;
                            }
                            else
                            {
                                t.SetParent(script.roots[side], false);
                                // Rest position is expressed in the holder's space, which is the
                                // space the bindposes and vertex offsets use.
                                boneRest[i] = script.roots[side].localPosition + offset;
                                if (kind == 1)
                                {
                                    wheelList.Add(t);
                                    wheelRadiusList.Add(boneRadius);
                                    wheelSideList.Add(side);
                                }
                                else
                                {
                                    lugList.Add(t);
                                    lugDistanceList.Add(boneRadius);
                                    lugSideList.Add(side);

                                    // The first lug of each side fixes where that
                                    // side's belt sits.
                                    if (!beltSet[side])
                                    {
                                        script.PathPoint(boneRadius, out Vector3 where, out _);
                                        // Example: with halfLength 1 and radius 0.5, a first lug
                                        // at distance 0 gives where = (0, 0.5, −1). An offset of
                                        // (0.4, 0.5, −1) then yields a beltCentre of (0.4, 0, 0).
                                        script.beltCentre[side] = offset - where;
                                        beltSet[side] = true;
                                    }
                                }
                            }
                            t.localPosition = offset;
                            boneArray[i] = t;
                        }
                        script.wheels = wheelList.ToArray();
                        script.wheelRadius = wheelRadiusList.ToArray();
                        script.wheelSide = wheelSideList.ToArray();
                        script.lugs = lugList.ToArray();
                        script.lugDistance = lugDistanceList.ToArray();
                        script.lugSide = lugSideList.ToArray();

                        // The two rear legs of the base skeleton shrink away while the
                        // treads grow in.
                        List<Transform> stiltList = new List<Transform>();
                        // Bones are matched by exact name; null entries are skipped.
                        foreach (Transform bone in body.bones)
                        {
                            if (bone && (bone.name == "RearLeg.L" || bone.name == "RearLeg.R")) stiltList.Add(bone);
                        }
                        script.stilts = stiltList.ToArray();

                        List<Transform> footList = new List<Transform>();
                        foreach (Transform bone in body.bones)
                        {
                            if (bone && (bone.name == "Ankle.L" || bone.name == "Ankle.R")) footList.Add(bone);
                        }
                        script.feet = footList.ToArray();

                        int vertexCount = r.ReadInt32();
                        Vector3[] positions = new Vector3[vertexCount];
                        Vector3[] normals = new Vector3[vertexCount];
                        Vector2[] uvs = new Vector2[vertexCount];
                        Vector2[] wireUvs = new Vector2[vertexCount];
                        Color32[] colours = new Color32[vertexCount];
                        BoneWeight[] weights = new BoneWeight[vertexCount];
                        // The mesh is unindexed. Triangle k is simply vertices 3k, 3k+1 and 3k+2.
                        int[] triangles = new int[vertexCount];

                        for (int i = 0; i < vertexCount; i++) positions[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        for (int i = 0; i < vertexCount; i++) normals[i] = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                        for (int i = 0; i < vertexCount; i++)
                        {
                            uvs[i] = new Vector2(r.ReadSingle(), r.ReadSingle());
                            // Every triangle of the wire mesh receives the same three corner UVs
                            // in order.
                            wireUvs[i] = wireCorners[i % 3];
                            colours[i] = new Color32(255, 255, 255, 255);
                            triangles[i] = i;
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            int bone = r.ReadByte();
                            weights[i].boneIndex0 = bone;
                            weights[i].weight0 = 1f;
                            // Stored positions are relative to their bone, so they are moved here
                            // into holder space.
                            positions[i] += boneRest[bone];
                        }

                        Matrix4x4[] bindposes = new Matrix4x4[boneCount];
                        // Bindposes are translation only. Each one undoes its bone's rest offset,
                        // so a vertex follows its bone's position, rotation and scale.
                        for (int i = 0; i < boneCount; i++) bindposes[i] = Matrix4x4.Translate(-boneRest[i]);

                        // The Unity-object check also triggers a rebuild if the shared mesh was
                        // destroyed.
                        if (!treadMesh)
                        {
                            treadMesh = MakeMesh("BastionTreads", positions, normals, uvs, null, weights, bindposes, triangles);
                            treadWireMesh = MakeMesh("BastionTreads.Wire", positions, normals, wireUvs, colours, weights, bindposes, triangles);
                        }

                        script.treadRenderer = all.gameObject.AddComponent<SkinnedMeshRenderer>();
                        script.treadRenderer.sharedMesh = treadMesh;
                        script.treadRenderer.bones = boneArray;
                        script.treadRenderer.rootBone = all;
                        // Fixed culling box in the holder's space. Unity recomputes bounds instead
                        // only when updateWhenOffscreen, copied from the body, is set.
                        script.treadRenderer.localBounds = new Bounds(new Vector3(0f, 0.4f, -0.3f), new Vector3(3f, 2f, 3.5f));
                        script.treadRenderer.updateWhenOffscreen = body.updateWhenOffscreen;
                        // One bone per vertex, matching the single full weight written above.
                        script.treadRenderer.quality = SkinQuality.Bone1;
                        script.treadRenderer.sharedMaterial = body.sharedMaterial;
                        // Starts hidden and collapsed. LateUpdate turns rendering on and scales
                        // the roots up once grow rises above 0.
                        script.treadRenderer.forceRenderingOff = true;

                        script.roots[0].localScale = Vector3.zero;
                        script.roots[1].localScale = Vector3.zero;
                        return script.treadRenderer;
                    }
                }
            }
        }

        private static Mesh MakeMesh(string name, Vector3[] positions, Vector3[] normals, Vector2[] uvs, Color32[] colors,
            BoneWeight[] weights, Matrix4x4[] bindposes, int[] triangles)
        {
            Mesh mesh = new Mesh
            {
                name = name
            };
            // 16-bit indices can address only 65,536 vertices, so larger meshes switch to 32-bit.
            mesh.indexFormat = positions.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.vertices = positions;
            mesh.normals = normals;
            mesh.uv = uvs;
            if (colors != null) mesh.colors32 = colors;
            mesh.boneWeights = weights;
            mesh.bindposes = bindposes;
            mesh.triangles = triangles;
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();
            // Passing true frees the CPU copy, so the mesh can no longer be read or edited from
            // script.
            mesh.UploadMeshData(true);
            return mesh;
        }

        /// <summary>A point on the belt's outline a given distance along the circuit, and the direction out of the belt there.</summary>
        private void PathPoint(float distance, out Vector3 point, out Vector3 outward)
        {
            float straight = 2f * halfLength;
            float arc = Mathf.PI * radius;
            // Repeat wraps negative or large distances into one circuit. With halfLength 1 and
            // radius 0.5 the circuit is 2 + 1.571 + 2 + 1.571 ≈ 7.14.
            distance = Mathf.Repeat(distance, 2f * straight + 2f * arc);

            // Top run, moving toward +z with outward pointing up.
            if (distance < straight)
            {
                point = new Vector3(0f, radius, -halfLength + distance);
                outward = Vector3.up;
                return;
            }
            distance -= straight;
            if (distance < arc)
            {
                // Front half-circle centred at z = halfLength. The angle falls from π/2 (up) to
                // −π/2 (down). Example: at distance 2.5, 0.5 is left after the straight, so the
                // angle is 0.571 and the point is (0, 0.270, 1.420).
                float angle = Mathf.PI * 0.5f - distance / radius;
                outward = new Vector3(0f, Mathf.Sin(angle), Mathf.Cos(angle));
                point = new Vector3(0f, 0f, halfLength) + outward * radius;
                return;
            }
            distance -= arc;
            if (distance < straight)
            {
                // Bottom run, back toward −z.
                point = new Vector3(0f, -radius, halfLength - distance);
                outward = Vector3.down;
                return;
            }
            distance -= straight;
            {
                // Rear half-circle from −π/2 down to −3π/2, which brings outward back to up.
                float angle = -Mathf.PI * 0.5f - distance / radius;
                outward = new Vector3(0f, Mathf.Sin(angle), Mathf.Cos(angle));
                point = new Vector3(0f, 0f, -halfLength) + outward * radius;
            }
        }

        private void Awake()
        {
            this.characterModel = base.GetComponent<CharacterModel>();
        }

        private void SetRolling(bool wanted)
        {
            // The start or stop sound plays only when the state changes, never every frame.
            if (wanted == rolling) return;
            rolling = wanted;
            Util.PlaySound(wanted ? BastionSounds.TreadLoopStart : BastionSounds.TreadLoopStop, base.gameObject);
        }

        private void OnDisable()
        {
            // Stops the loop sound so it does not keep playing while the component is off.
            SetRolling(false);
        }

        private void LateUpdate()
        {
            if (!treadRenderer || roots == null || roots.Length < 2)
            {
                return;
            }

            bool wanted = BastionTank.IsTank(characterModel ? characterModel.body : null);
            float target = wanted ? 1f : 0f;

            // The step is capped at 0.05 s so a long frame cannot kick the spring too hard.
            float deltaTime = Mathf.Min(Time.deltaTime, 0.05f);

            // Spring stiffness is 60 and damping 11. Critical damping would be 2√60 ≈ 15.5, so the
            // grow settles with a small overshoot.
            float stretch = (target - grow) * 60f - growVelocity * 11f;
            growVelocity += stretch * deltaTime;
            grow = Mathf.Max(0f, grow + growVelocity * deltaTime);
            // When hiding, a tiny residue is snapped to exactly 0 so the treads actually switch
            // off.
            if (!wanted && grow < 0.01f)
            {
                grow = 0f;
                growVelocity = 0f;
            }

            bool showing = grow > 0f;
            // The flag is written only when it differs from the wanted state.
            if (treadRenderer.forceRenderingOff == showing) treadRenderer.forceRenderingOff = !showing;

            // The rear legs shrink as the treads grow. They are restored once the
            // treads are gone.
            if (stilts != null && (showing || stiltsHidden))
            {
                // Legs scale as 1 − grow, held within 0 to 1.
                Vector3 scale = Vector3.one * Mathf.Clamp01(1f - grow);
                for (int i = 0; i < stilts.Length; i++) if (stilts[i]) stilts[i].localScale = scale;

                // The ankles stay a little longer than the legs above them.
                Vector3 footScale = Vector3.one * (1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.6f, 1f, grow)));
                // Ankles stay full size until grow reaches 0.6 and vanish by 1. Example: at grow
                // 0.8 the ramp value is 0.5, SmoothStep gives 0.5, and the ankles are half size
                // while the legs are at 0.2.
                for (int i = 0; feet != null && i < feet.Length; i++) if (feet[i]) feet[i].localScale = footScale;

                // After the treads vanish, this pass has just set both scales back to 1, so the
                // flag clears.
                stiltsHidden = showing;
            }

            if (!showing)
            {
                // Forgetting the last pose stops the movement made while hidden from rolling the
                // belt on reappearing.
                hasLast = false;
                SetRolling(false);
                return;
            }

            Vector3 growScale = Vector3.one * grow;
            roots[0].localScale = growScale;
            roots[1].localScale = growScale;

            Vector3 facing = this.transform.forward;
            if (hasLast)
            {
                // Travel is divided by the body's scale so a scaled body rolls its
                // treads at the distance it actually covers.
                float scale = Mathf.Max(transform.lossyScale.x, 0.0001f);
                // Only the component along the current facing counts, so sideways sliding does not
                // roll the belt.
                float forward = Vector3.Dot(this.transform.position - this.lastPosition, facing) / scale;
                // Yaw change about world up, converted to radians.
                float turned = Vector3.SignedAngle(this.lastForward, facing, Vector3.up) * Mathf.Deg2Rad;
                // Moving means more than 0.4 units per second forward or 0.3 rad per second of
                // turning.
                bool moving = wanted && (Mathf.Abs(forward) > 0.4f * deltaTime || Mathf.Abs(turned) > 0.3f * deltaTime);

                stillTime = moving ? 0f : stillTime + deltaTime;

                // The sound stays on for 0.15 s after motion stops, which smooths over brief
                // pauses.
                bool engaged = wanted && stillTime < 0.15f;
                SetRolling(engaged);

                for (int i = 0; i < 2; i++)
                {
                    // Turning moves each side's belt by its sideways distance from the centre.
                    float sideOffset = roots[i].localPosition.x + beltCentre[i].x;
                    // Example: turning 0.1 rad with a side offset of 0.8 takes 0.08 from that
                    // side, while a side at −0.8 gains 0.08.
                    travelled[i] += forward - turned * sideOffset;
                }
            }
            this.lastPosition = this.transform.position;
            this.lastForward = facing;
            this.hasLast = true;

            for (int i = 0; i < lugs.Length; i++)
            {
                int side = lugSide[i];
                // Each lug keeps its starting spacing and moves by its side's travel.
                PathPoint(lugDistance[i] + travelled[side], out Vector3 where, out Vector3 outward);
                lugs[i].localPosition = beltCentre[side] + where;

                // Rotates outward a quarter turn about x to get the belt direction. On the top
                // run, up becomes +z.
                Vector3 along = new Vector3(0f, -outward.z, outward.y);
                lugs[i].localRotation = Quaternion.LookRotation(along, outward);
            }

            for (int i = 0; i < wheels.Length; i++)
            {
                // The spin angle is arc length divided by radius. Example: 0.5 travelled on a
                // wheel of radius 0.25 gives 2 rad ≈ 114.6°.
                float angle = travelled[wheelSide[i]] / Mathf.Max(wheelRadius[i], 0.001f) * Mathf.Rad2Deg;
                wheels[i].localRotation = Quaternion.Euler(angle, 0f, 0f);
            }
        }
    }
}
