// Stand-in for UnityEngine's input, asset bundles, Addressables and UNet networking (one machine that is
// host and only player: the writer and reader really round-trip bytes).
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        CapsLock = 301, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        /// <summary>
        /// GetKeyDown and GetKey read the same set, which is cleared at the end of each frame, so a
        /// pressed key counts as held for one frame only; in Unity GetKey stays true while the key
        /// is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKey(KeyCode key) => pressed.Contains(key);
        /// <summary>Stand-in only: the key goes down (and is held) for the coming frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
        internal static void EndFrame() => pressed.Clear();
    }

    /// <summary>Reads the plain-text placeholder bundle that stands in for the mod's art.</summary>
    public class AssetBundle : Object
    {
        Placeholders assets;
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path), assets = new Placeholders(File.ReadAllText(path)) };
        }
        public T LoadAsset<T>(string name) where T : Object => assets.Load<T>(name);
    }
}

namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        internal AsyncOperationHandle(T result) { this.result = result; }
        public T WaitForCompletion() => result;
        public T Result => result;
    }

    /// <summary>Serves the game's own assets from the stand-in's placeholder list.</summary>
    public static class Addressables
    {
        /// <summary>
        /// The handle already holds its result, so the load completes at once; Addressables
        /// normally loads in the background.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            new AsyncOperationHandle<T>(Placeholders.Game.Load<T>(key.ToString()));
    }
}

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public uint Value;
        public NetworkInstanceId(uint value) { Value = value; }
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : Behaviour
    {
        public NetworkInstanceId netId { get; internal set; }
    }

    public static class NetworkServer
    {
        static uint nextId = 1;
        static readonly Dictionary<uint, GameObject> spawned = new Dictionary<uint, GameObject>();
        /// <summary>
        /// Always true in this stub; UNet reports true only while a server is running.
        /// </summary>
        public static bool active => true;

        public static void Spawn(GameObject obj)
        {
            NetworkIdentity id = obj.GetComponent<NetworkIdentity>();
            if (!id) throw new InvalidOperationException("NetworkServer.Spawn: " + obj.name + " has no NetworkIdentity.");
            id.netId = new NetworkInstanceId(nextId++);
            spawned[id.netId.Value] = obj;
        }

        public static void Destroy(GameObject obj) => Object.Destroy(obj);

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            spawned.TryGetValue(netId.Value, out GameObject go) && go ? go : null;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public void Write(NetworkInstanceId value) => writer.Write(value.Value);
        public void Write(bool value) => writer.Write(value);
        public void Write(byte value) => writer.Write(value);
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public bool ReadBoolean() => reader.ReadBoolean();
        public byte ReadByte() => reader.ReadByte();
    }
}
