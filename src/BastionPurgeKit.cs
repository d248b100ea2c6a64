/*
 * Builds and caches the mesh pieces of a skin assembled from borrowed parts, keyed by recipe
 * string. Get returns the cached list on later calls, including the empty list left when Build
 * returns false or throws, so a failed recipe is never retried. Builder gathers per-vertex streams
 * and turns them into a skinned Mesh that uses the caller's bindposes and bounds.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using ILogger = BastionMod.Log;

namespace BastionMod.Survivors.Bastion {
    internal static partial class BastionPurgeKit {
        internal const string BodyRecipe =
            "purge.kit.bin";

        /// <summary>
        /// Keyed by recipe alone, so later calls with other bindposes or bounds still get the first
        /// result.
        /// </summary>
        private static readonly Dictionary<string, List<Piece>> cache =
            new Dictionary<string, List<Piece>>();

        /// <summary>The skin's pieces, built once per recipe and cached. A failed
        /// build caches an empty list.</summary>
        internal static List<Piece> Get(string recipe, Matrix4x4[] bindposes, Bounds bounds) {
            if (cache.TryGetValue(recipe, out List<Piece> pieces)) {
                return pieces;
            }

            List<Piece> built = new List<Piece>();
            try {
                if (!Build(recipe, built, bindposes, bounds)) {
                    built.Clear();
                }
            } catch (Exception e) {
                Log.Error($"Purge skin: failed to assemble the borrowed parts ({recipe}) — {e}");
                built.Clear();
            }

            cache[recipe] = built;
            return built;
        }

        internal class Piece {
            internal string name;
            internal Mesh mesh;
            internal Material material;
            internal bool stow;
        }

        /// <summary>
        /// The lists run in parallel per vertex: index i in positions, normals, tangents, uvs and
        /// weights describes one vertex, and triangles holds indices into them.
        /// </summary>
        private class Builder {
            internal readonly List<Vector3> positions = new List<Vector3>();
            internal readonly List<Vector3> normals = new List<Vector3>();
            internal readonly List<Vector4> tangents = new List<Vector4>();
            internal readonly List<Vector2> uvs = new List<Vector2>();
            internal readonly List<BoneWeight> weights = new List<BoneWeight>();
            internal readonly List<int> triangles = new List<int>();

            internal Mesh ToMesh(string name, bool hasTangents, Matrix4x4[] bindposes, Bounds bounds) {
                Mesh mesh = new Mesh();
                mesh.name = name;

                // Borrowed meshes can run past 65535 vertices, and an index past the
                // format wraps to empty triangles with no error to show for it.
                mesh.indexFormat = positions.Count > 65535
                    ? UnityEngine.Rendering.IndexFormat.UInt32
                    : UnityEngine.Rendering.IndexFormat.UInt16;

                mesh.SetVertices(positions);
                mesh.SetNormals(normals);
                if (hasTangents) {
                    mesh.SetTangents(tangents);
                }

                mesh.SetUVs(0, uvs);
                // The weights array needs exactly one entry per position.
                mesh.boneWeights = weights.ToArray();
                mesh.bindposes = bindposes;
                mesh.SetTriangles(triangles, 0);

                // the part's own bounds would frustum-cull it the moment it strays from the torso
                mesh.bounds = bounds;
                // Passing true frees the CPU copy, so the mesh can no longer be read from script
                // afterwards.
                mesh.UploadMeshData(true);
                return mesh;
            }
        }
    }
}
