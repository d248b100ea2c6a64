/*
 * Provides BAS-10's emote keys and loads baked emote clips from resources embedded in the
 * assembly. BastionConfig.Init calls InitConfig to bind the keys, and PressedEmote polls them.
 * GetClip turns an emote index into a clip, loading it on first use through BastionEmoteClip.Load,
 * which decodes the compressed binary into flat per-frame arrays. Sample then maps playback time
 * to the two frames to blend and the blend weight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using BastionMod.Modules;
using BepInEx.Configuration;
using UnityEngine;

namespace BastionMod.Survivors.Bastion
{
    // BAS-10's emotes, baked offline and embedded as resources.
    //
    // Each clip is a bone tree over time: an intro that plays once, then a loop. Optional
    // per-frame anchor tracks carry a transform for the whole model alongside the bones.
    public static class BastionEmotes
    {
        /// <summary>
        /// Indices into names, clips and loaded; the first three also index keys.
        /// </summary>
        public const int Rest = 0, Dance = 1, Bird = 2, NoBird = 3;
        // Ordered to match the constants above.
        private static readonly string[] names = { "rest", "dance", "bird", "slump" };
        private static readonly BastionEmoteClip[] clips = new BastionEmoteClip[names.Length];
        /// <summary>
        /// Kept apart from clips so a failed load, which leaves its clip null, isn't tried again.
        /// </summary>
        private static readonly bool[] loaded = new bool[names.Length];

        public static ConfigEntry<KeyboardShortcut>[] keys;

        public static void InitConfig()
        {
            const string section = "Bastion - Emotes";
            // Three entries in Rest, Dance, Bird order, so PressedEmote can only return 0–2;
            // NoBird has no key and is reached only by index through GetClip.
            keys = new[]
            {
                BastionMod.Modules.Config.BindAndOptions(section, "Rest",
                    new KeyboardShortcut(KeyCode.Alpha1),
                    "Key for the Rest emote: BAS-10 settles down and powers off until you move."),
                BastionMod.Modules.Config.BindAndOptions(section, "Robot Dance",
                    new KeyboardShortcut(KeyCode.Alpha2),
                    "Key for the Robot Dance emote."),
                BastionMod.Modules.Config.BindAndOptions(section, "Bird Moment",
                    new KeyboardShortcut(KeyCode.Alpha3),
                    "Key for the Bird Moment emote: BAS-10 holds out his hand and his Jade Thrinch perches on it."),
            };
        }

        // Index of the first emote whose key was pressed; -1 otherwise.
        public static int PressedEmote()
        {
            if (keys == null)
            {
                return -1;
            }
            for (int i = 0; i < keys.Length; i++)
            {
                // Checked in order, so when several keys are pressed on the same frame the lowest
                // index wins.
                if (BastionMod.Modules.Config.GetKeyPressed(keys[i].Value))
                {
                    return i;
                }
            }
            return -1;
        }

        public static BastionEmoteClip GetClip(int index)
        {
            if (index < 0 || index >= names.Length)
            {
                return null;
            }
            if (!loaded[index])
            {
                // Marked before the attempt, so an exception is logged once and later calls return
                // null without reading the resource again.
                loaded[index] = true;
                try
                {
                    clips[index] = BastionEmoteClip.Load(names[index]);
                }
                catch (Exception e)
                {
                    Log.Error("Emote '" + names[index] + "' failed to load — " + e);
                }
            }
            return clips[index];
        }
    }

    public class BastionEmoteClip
    {
        /// <summary>
        /// Frames per second of the baked data; Sample uses it to turn seconds into frame numbers.
        /// </summary>
        public float fps;
        public int introFrames;
        public int loopFrames;
        public string[] bonePaths;
        public Vector3[] positions; // [frame * bones + bone]
        public Quaternion[] rotations;
        public Vector3[] scales;
        public Vector3[] anchorPositions; // per frame, optional
        public Quaternion[] anchorRotations;
        /// <summary>
        /// False where the baked anchor was NaN; the matching anchor entries then hold zero and
        /// identity.
        /// </summary>
        public bool[] hasAnchor;

        public int frameCount => introFrames + loopFrames;

        // Clip time (seconds, may run past the end) to the two frames to blend between and
        // the blend weight. Intro plays once; the loop then repeats.
        public void Sample(float time, out int a, out int b, out float t)
        {
            // Negative time is clamped to the start. With fps 30, 10 intro and 20 loop frames: at
            // 0.2 s f = 6, giving a = 6, b = 7, t = 0; at 1.0 s f = 30, the phase wraps to 0,
            // giving a = 10, b = 11.
            float f = Mathf.Max(0f, time) * fps;
            if (f < introFrames)
            {
                a = Mathf.FloorToInt(f);
                // Capped at the last frame; on the final intro frame b is the first loop frame, so
                // the intro blends straight into the loop.
                b = Mathf.Min(a + 1, frameCount - 1);
                t = f - a;
                return;
            }
            float phase = Mathf.Repeat(f - introFrames, loopFrames);
            int frame = Mathf.Min(Mathf.FloorToInt(phase), loopFrames - 1);
            a = introFrames + frame;
            // On the last loop frame b wraps to the first loop frame, never back into the intro.
            b = introFrames + (frame + 1) % loopFrames;
            t = phase - frame;
        }

        // BEM1: a gzipped stream that opens with a four-byte magic.
        public static BastionEmoteClip Load(string name)
        {
            using (Stream embedded = typeof(BastionEmoteClip).Assembly.GetManifestResourceStream(
                       "BastionMod.Emotes." + name + ".emote"))
            {
                if (embedded == null)
                {
                    throw new FileNotFoundException("embedded emote missing: " + name);
                }
                using (GZipStream gunzip = new GZipStream(embedded, CompressionMode.Decompress))
                using (MemoryStream uncompressed = new MemoryStream())
                {
                    // Fully decompressed into memory first and then parsed with a BinaryReader,
                    // which reads little-endian values.
                    gunzip.CopyTo(uncompressed);
                    uncompressed.Position = 0;
                    using (BinaryReader reader = new BinaryReader(uncompressed))
                    {
                        if (new string(reader.ReadChars(4)) != "BEM1")
                        {
                            throw new InvalidDataException("bad emote header");
                        }
                        BastionEmoteClip clip = new BastionEmoteClip();
                        clip.fps = reader.ReadSingle();
                        clip.introFrames = reader.ReadInt32();
                        clip.loopFrames = reader.ReadInt32();
                        int bones = reader.ReadInt32();
                        clip.bonePaths = new string[bones];
                        for (int i = 0; i < bones; i++)
                        {
                            // Each bone path is stored as a UInt16 byte count followed by that
                            // many UTF-8 bytes.
                            clip.bonePaths[i] = Encoding.UTF8.GetString(
                                reader.ReadBytes(reader.ReadUInt16()));
                        }
                        int total = clip.frameCount;
                        clip.positions = new Vector3[total * bones];
                        clip.rotations = new Quaternion[total * bones];
                        clip.scales = new Vector3[total * bones];
                        // Frame-major with ten floats per entry (position xyz, rotation xyzw,
                        // scale xyz), so entry i holds frame i / bones and bone i % bones.
                        for (int i = 0; i < total * bones; i++)
                        {
                            clip.positions[i] = new Vector3(reader.ReadSingle(),
                                reader.ReadSingle(), reader.ReadSingle());
                            clip.rotations[i] = new Quaternion(reader.ReadSingle(),
                                reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                            clip.scales[i] = new Vector3(reader.ReadSingle(),
                                reader.ReadSingle(), reader.ReadSingle());
                        }
                        clip.anchorPositions = new Vector3[total];
                        clip.anchorRotations = new Quaternion[total];
                        clip.hasAnchor = new bool[total];
                        // Then seven floats per frame for the anchor, position before rotation,
                        // with a NaN x marking a frame that has none.
                        for (int i = 0; i < total; i++)
                        {
                            Vector3 p = new Vector3(reader.ReadSingle(),
                                reader.ReadSingle(), reader.ReadSingle());
                            Quaternion r = new Quaternion(reader.ReadSingle(),
                                reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                            clip.hasAnchor[i] = !float.IsNaN(p.x);
                            clip.anchorPositions[i] = clip.hasAnchor[i] ? p : Vector3.zero;
                            clip.anchorRotations[i] = clip.hasAnchor[i] ? r : Quaternion.identity;
                        }
                        return clip;
                    }
                }
            }
        }
    }
}
