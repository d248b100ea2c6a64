/*
 * Supplies wireframe replacement meshes for skinned renderers, keyed by a stock mesh's name plus a
 * group string. On a cache miss, Get calls Load, which reads the embedded resource
 * "BastionMod.Skins.<key>.wire.bin", decompresses it and parses the binary layout. Load builds a
 * Mesh that takes its bounds from the stock mesh, and it also stores the parsed bindposes.
 * GetBindposes only reads that store, so it returns null for any key that Get has not yet built. A
 * missing resource or a parse failure leaves null in the cache, and only the failure is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Rendering;

namespace BastionMod.Survivors.Bastion
{
    // The wireframe mesh some skins wear: identical pose and skinning to the
    // stock submesh, every triangle split into its own three vertices.
    // Built once per mesh from an embedded gzip resource and cached.
    internal static class BastionWireMesh
    {
        /// <summary>
        /// Group names that are appended to the stock mesh name to form both the cache key and the
        /// resource name.
        /// </summary>
        internal const string Armor = "armor", Frame = "frame", Weapon = "weapon", Optic = "optic",
            Purge = "purge", Meridian = "meridian", Hollow = "hollow", HollowTar = "hollowtar",
            HollowTarStow = "hollowtarstow", HollowFloat = "hollowfloat";

        private static readonly Dictionary<string, Mesh> cache = new Dictionary<string, Mesh>();
        /// <summary>
        /// Filled by Load under the same key as cache, but only after the parse reaches the
        /// bindposes.
        /// </summary>
        private static readonly Dictionary<string, Matrix4x4[]> bindposeCache = new Dictionary<string, Matrix4x4[]>();

        // the mesh's own bindposes, for renderers that instantiate it elsewhere
        internal static Matrix4x4[] GetBindposes(Mesh stock, string group)
        {
            Matrix4x4[] b;
            // Returns null for a null or destroyed stock mesh, and for any key that has not been
            // loaded yet.
            return stock && bindposeCache.TryGetValue(stock.name + "." + group, out b) ? b : null;
        }

        internal static Mesh Get(Mesh stock, string group)
        {
            if (!stock)
            {
                return null;
            }

            // Two stock meshes with the same name share one cached wire mesh.
            string key = stock.name + "." + group;
            Mesh wire;
            if (cache.TryGetValue(key, out wire))
            {
                return wire;
            }

            Mesh built = null;
            try
            {
                built = Load(stock, key);
            }
            catch (Exception exception)
            {
                // Caught failures include the header check below and a truncated stream, which
                // makes BinaryReader throw. Both end up as a null result.
                Log.Error("Alloyed skin: failed to build the wire mesh " + key + " — " + exception);
            }

            cache[key] = built; //null included, so a broken asset isn't retried every frame
            return built;
        }

        // the wireframe materials name their shader; nothing else does
        internal static bool IsWireMaterial(Material material)
        {
            return material && material.shader && material.shader.name.Contains("Wireframe");
        }

        private static Mesh Load(Mesh stock, string key)
        {
            // For example, group armor on a stock mesh named X reads
            // "BastionMod.Skins.X.armor.wire.bin". A missing resource returns null and nothing is
            // logged.
            using (Stream resource = typeof(BastionWireMesh).Assembly
                .GetManifestResourceStream("BastionMod.Skins." + key + ".wire.bin"))
            {
                if (resource == null)
                {
                    return null;
                }

                using (var gzip = new GZipStream(resource, CompressionMode.Decompress))
                using (var raw = new MemoryStream())
                {
                    // The whole payload is decompressed into memory and rewound to the start
                    // before any parsing.
                    gzip.CopyTo(raw);
                    raw.Position = 0;
                    using (var reader = new BinaryReader(raw))
                    {
                        // BinaryReader decodes as UTF-8 by default, so the four-character tag is
                        // four ASCII bytes.
                        string magic = new string(reader.ReadChars(4));
                        if (magic != "BWM1")
                        {
                            throw new InvalidDataException("bad wire mesh header");
                        }

                        // The vertex and index count. Each triangle owns three vertices, and Unity
                        // rejects an index count that isn't a multiple of three.
                        int vertexCount = reader.ReadInt32();
                        // The number of 4x4 bindpose matrices stored at the end of the payload.
                        int bindcount = reader.ReadInt32();
                        var pos = new Vector3[vertexCount];
                        var nrm = new Vector3[vertexCount];
                        var tan = new Vector4[vertexCount];
                        var uv = new Vector2[vertexCount];
                        var col = new Color32[vertexCount];
                        var weights = new BoneWeight[vertexCount];
                        var tris = new int[vertexCount];
                        // Attributes are stored as separate runs, not interleaved: all positions,
                        // then all normals, then xyzw tangents, then UVs, then four bone-index
                        // bytes per vertex, then four weights per vertex. Because each bone index
                        // is one byte, it can only address bones 0 to 255.
                        for (int i = 0; i < vertexCount; i++)
                        {
                            pos[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            nrm[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            tan[i] = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            weights[i].boneIndex0 = reader.ReadByte();
                            weights[i].boneIndex1 = reader.ReadByte();
                            weights[i].boneIndex2 = reader.ReadByte();
                            weights[i].boneIndex3 = reader.ReadByte();
                        }
                        for (int i = 0; i < vertexCount; i++)
                        {
                            weights[i].weight0 = reader.ReadSingle();
                            weights[i].weight1 = reader.ReadSingle();
                            weights[i].weight2 = reader.ReadSingle();
                            weights[i].weight3 = reader.ReadSingle();
                            col[i] = new Color32(255, 255, 255, 255);
                            // Since every triangle already has its own three vertices, the index
                            // buffer is simply 0 to n-1. Vertex colors are all opaque white.
                            tris[i] = i;
                        }
                        var poses = new Matrix4x4[bindcount];
                        for (int i = 0; i < bindcount; i++)
                        {
                            Matrix4x4 m = default(Matrix4x4);
                            for (int j = 0; j < 4; j++)
                            {
                                for (int k = 0; k < 4; k++)
                                {
                                    // The Matrix4x4 indexer is [row, column], so each matrix is
                                    // read row by row, 16 floats in all.
                                    m[j, k] = reader.ReadSingle();
                                }
                            }
                            poses[i] = m;
                        }

                        bindposeCache[key] = poses;
                        var wire = new Mesh();
                        wire.name = key + ".Wire";
                        // Indices run up to vertexCount - 1, so vertex counts above 65535 switch
                        // to 32-bit indices.
                        wire.indexFormat = vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                        wire.vertices = pos;
                        wire.normals = nrm;
                        wire.tangents = tan;
                        wire.uv = uv;
                        wire.colors32 = col;
                        wire.boneWeights = weights;
                        wire.bindposes = poses;
                        // Triangles are assigned after the vertex arrays because Unity checks each
                        // index against the current vertex count.
                        wire.triangles = tris;
                        // Bounds are copied from the stock mesh rather than recalculated, so
                        // culling uses the same volume as the stock mesh.
                        wire.bounds = stock.bounds;
                        // Passing true frees the CPU-side copy, so scripts can no longer read or
                        // modify this mesh afterwards.
                        wire.UploadMeshData(true);
                        return wire;
                    }
                }
            }
        }
    }
}
