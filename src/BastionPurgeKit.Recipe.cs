/*
 * Builds the purge skin's mesh pieces from a gzip-compressed binary recipe embedded in the
 * assembly, reading each piece's data in the fixed order that the summary of Build gives. Each
 * piece takes its material from the main asset bundle by name, gets its vertex data in a Builder,
 * and is turned into a mesh that shares the caller's bindposes and bounds.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace BastionMod.Survivors.Bastion {
    internal static partial class BastionPurgeKit {
        /// <summary>
        /// Reads the embedded recipe "BastionMod.Skins.&lt;recipe&gt;", a gzip stream: "BPK1", the piece count,
        /// then per piece its name, stow flag, bundle material name and tangent flag, the vertex count, positions,
        /// normals, tangents when flagged, UVs, four bone index bytes and four weights per vertex, the index count
        /// and the indices. False when the recipe is absent.
        /// </summary>
        private static bool Build(string recipe, List<Piece> built, Matrix4x4[] bindposes, Bounds bounds) {
            // A missing resource returns false without touching the list.
            using (Stream resource = typeof(BastionPurgeKit).Assembly.GetManifestResourceStream("BastionMod.Skins." + recipe)) {
                if (resource == null) {
                    return false;
                }

                // The whole stream is decompressed into memory before it is read.
                using (GZipStream gzip = new GZipStream(resource, CompressionMode.Decompress))
                using (MemoryStream raw = new MemoryStream()) {
                    gzip.CopyTo(raw);
                    raw.Position = 0;
                    using (BinaryReader reader = new BinaryReader(raw)) {
                        // Any other first four characters throw instead of returning false.
                        if (new string(reader.ReadChars(4)) != "BPK1") {
                            throw new InvalidDataException("bad purge kit header");
                        }

                        int pieceCount = reader.ReadInt32();
                        for (int p = 0; p < pieceCount; p++) {
                            // Strings are stored as a UInt16 byte length followed by that many
                            // UTF-8 bytes, as ReadString reads them.
                            Piece piece = new Piece { name = ReadString(reader), stow = reader.ReadByte() != 0 };
                            string materialName = ReadString(reader);
                            // The material is null when the main bundle is not loaded.
                            piece.material = Modules.Asset.MainAssetBundle ? Modules.Asset.MainAssetBundle.LoadAsset<Material>(materialName) : null;
                            bool hasTangents = reader.ReadByte() != 0;

                            Builder builder = new Builder();
                            int vertexCount = reader.ReadInt32();
                            for (int i = 0; i < vertexCount; i++) {
                                builder.positions.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            }
                            for (int i = 0; i < vertexCount; i++) {
                                builder.normals.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            }
                            // Tangents are present in the stream only when the piece's flag is
                            // set, so skipping this loop keeps the later fields aligned.
                            for (int i = 0; hasTangents && i < vertexCount; i++) {
                                builder.tangents.Add(new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                            }
                            for (int i = 0; i < vertexCount; i++) {
                                builder.uvs.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
                            }
                            // Each bone weight is filled in two passes: all vertices' four index
                            // bytes first, then all their four weights. Because BoneWeight is a
                            // struct, each one is copied out, changed and stored back.
                            for (int i = 0; i < vertexCount; i++) {
                                builder.weights.Add(new BoneWeight {
                                    boneIndex0 = reader.ReadByte(), boneIndex1 = reader.ReadByte(),
                                    boneIndex2 = reader.ReadByte(), boneIndex3 = reader.ReadByte(),
                                });
                            }
                            for (int i = 0; i < vertexCount; i++) {
                                BoneWeight w = builder.weights[i];
                                w.weight0 = reader.ReadSingle();
                                w.weight1 = reader.ReadSingle();
                                w.weight2 = reader.ReadSingle();
                                w.weight3 = reader.ReadSingle();
                                builder.weights[i] = w;
                            }
                            // The index count is read separately from the vertex count, so a piece
                            // of 300 vertices may have any number of indices.
                            int indexCount = reader.ReadInt32();
                            for (int i = 0; i < indexCount; i++) {
                                builder.triangles.Add(reader.ReadInt32());
                            }

                            // The mesh takes the name "Purge" plus the piece's name, and every
                            // piece shares the same bindposes and bounds.
                            piece.mesh = builder.ToMesh("Purge" + piece.name, hasTangents, bindposes, bounds);
                            built.Add(piece);
                        }
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a UInt16 byte length, then that many bytes decoded as UTF-8.
        /// </summary>
        private static string ReadString(BinaryReader reader) {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
        }
    }
}
