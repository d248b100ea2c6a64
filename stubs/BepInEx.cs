// Stand-in for BepInEx: plugin discovery by [BepInPlugin] ordered by dependencies, Chainloader.PluginInfos,
// config files bound to a real .cfg (written with defaults, read back when edited), and logging.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using StandIn;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public static class Paths
    {
        public static string GameRootPath { get; internal set; } = Directory.GetCurrentDirectory();
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = meta, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), meta);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Loads the plugin types found, each after the plugins it depends on, on one manager object.</summary>
        public static void Start(string gameRoot, IEnumerable<Type> pluginTypes)
        {
            Paths.GameRootPath = gameRoot;
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            var pending = pluginTypes.Where(t => t.GetCustomAttribute<BepInPlugin>() != null).ToList();
            var guids = new HashSet<string>(pending.Select(t => t.GetCustomAttribute<BepInPlugin>().GUID));
            while (pending.Count > 0)
            {
                // BepInEx skips a plugin whose hard dependency is not installed, but this stub
                // ignores any dependency it cannot find. When no pending plugin is ready, it loads
                // the first one anyway.
                Type next = pending.FirstOrDefault(t => t.GetCustomAttributes<BepInDependency>()
                    .All(d => !guids.Contains(d.DependencyGUID) || PluginInfos.ContainsKey(d.DependencyGUID))) ?? pending[0];
                pending.Remove(next);
                BepInPlugin meta = next.GetCustomAttribute<BepInPlugin>();
                Trace.Write($"[Info   :   BepInEx] Loading [{meta.Name} {meta.Version}]");
                var plugin = (BaseUnityPlugin)manager.AddComponent(next);
                PluginInfos[meta.GUID] = plugin.Info;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        void Log(string level, object data) => Trace.Write($"[{level,-7}:{SourceName,10}] {data}");
        public void LogDebug(object data) => Log("Debug", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        readonly KeyCode[] keys;
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { keys = new[] { mainKey }.Concat(modifiers).ToArray(); }
        public KeyCode MainKey => keys != null && keys.Length > 0 ? keys[0] : KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => keys?.Skip(1) ?? Enumerable.Empty<KeyCode>();
        public string Serialize() => string.Join(" + ", keys ?? new KeyCode[0]);
        public static KeyboardShortcut Deserialize(string text)
        {
            // An unknown key name makes Enum.Parse throw here. BepInEx's Deserialize instead
            // catches the error, logs it and returns an empty shortcut.
            KeyCode[] parsed = text.Split('+').Select(s => s.Trim()).Where(s => s.Length > 0).Select(s => (KeyCode)Enum.Parse(typeof(KeyCode), s)).ToArray();
            return parsed.Length == 0 ? new KeyboardShortcut(KeyCode.None) : new KeyboardShortcut(parsed[0], parsed.Skip(1).ToArray());
        }
    }

    public sealed class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public sealed class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public object DefaultValue { get; protected set; }
        public abstract object BoxedValue { get; }
        internal static string Write(object v) => v is KeyboardShortcut k ? k.Serialize() : v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
        internal static object Read(string s, Type t) => t == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(s) : Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        internal static string TypeName(Type t) => t == typeof(bool) ? "Boolean" : t == typeof(float) ? "Single" : t.Name;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            Definition = definition;
            Description = description;
            DefaultValue = defaultValue;
            value = defaultValue;
        }
        /// <summary>
        /// Every set rewrites the whole file and raises no change event, whereas BepInEx raises
        /// SettingChanged and saves only while SaveOnConfigSet is on.
        /// </summary>
        public T Value { get => value; set { this.value = value; file.Save(); } }
        public override object BoxedValue => value;
        internal void Load(string text) { try { value = (T)Read(text, typeof(T)); } catch (Exception) { } }
    }

    public class ConfigFile
    {
        readonly string path;
        readonly BepInPlugin owner;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, BepInPlugin ownerMetadata)
        {
            path = configPath;
            owner = ownerMetadata;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    saved[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Each call adds a new entry, so binding the same section and key twice writes that key
        /// twice. BepInEx instead returns the entry already bound for that definition.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
            if (saved.TryGetValue((definition.Section, definition.Key), out string text)) entry.Load(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
            sb.AppendLine($"## Plugin GUID: {owner.GUID}");
            foreach (var group in entries.GroupBy(e => e.Definition.Section))
            {
                sb.AppendLine().AppendLine($"[{group.Key}]");
                foreach (ConfigEntryBase e in group)
                {
                    sb.AppendLine().AppendLine("## " + e.Description.Description);
                    sb.AppendLine("# Setting type: " + ConfigEntryBase.TypeName(e.DefaultValue.GetType()));
                    sb.AppendLine("# Default value: " + ConfigEntryBase.Write(e.DefaultValue));
                    sb.AppendLine($"{e.Definition.Key} = {ConfigEntryBase.Write(e.BoxedValue)}");
                }
            }
            if (!File.Exists(path)) Trace.Write("config file written: " + path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }
    }
}
