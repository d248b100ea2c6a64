// The stand-in's reader of placeholder lists: the game's assets (placeholders.txt) and the mod's plain-text
// bundle share this format. Each asset is blank and carries only the children, components and values listed.
//
//   # comment
//   Type name{field=value;...}                 a non-GameObject asset (Sprite, Material, ItemDef, ...);
//                                               a Material's _Property=r,g,b[,a] or =f sets a colour or float
//   ItemDef NameA NameB ...                     several blank assets of one type
//   GameObject name [@layer] [= Template] [: Component Component{field=value;...} ...]
//   Template name ...                           a GameObject only copied by others
//       child [@layer] [: ...]                  children, indented four spaces a level
//
// A value naming a Transform, GameObject or Component is looked up in the asset's own tree; one naming
// another asset is that asset of this list (a blank one of the field's type when it is not declared).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Layers
    {
        public const int Default = 0, EntityPrecise = 10, World = 11, Debris = 13, Projectile = 14, FakeActor = 16, Interactable = 17;
        internal static int Parse(string name) => (int)typeof(Layers).GetField(char.ToUpperInvariant(name[0]) + name.Substring(1)).GetValue(null);
    }

    public class Placeholders
    {
        class Decl { public string type, name, header; public int indent; public readonly List<Decl> children = new List<Decl>(); }

        static Placeholders game;
        /// <summary>The game's own assets, read from placeholders.txt beside the stand-in's assembly.</summary>
        public static Placeholders Game => game ?? (game = new Placeholders(File.ReadAllText(
            Path.Combine(Path.GetDirectoryName(typeof(Placeholders).Assembly.Location), "placeholders.txt"))));

        readonly Dictionary<string, Decl> decls = new Dictionary<string, Decl>();
        readonly Dictionary<string, Object> built = new Dictionary<string, Object>();
        static Dictionary<string, Type> types;

        public Placeholders(string text)
        {
            var stack = new Stack<Decl>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int indent = line.Length - line.TrimStart().Length;
                line = line.Trim();
                string head = line.Split(':')[0].Trim();
                var d = new Decl { indent = indent, header = line.Contains(":") ? line.Substring(line.IndexOf(':') + 1).Trim() : "" };
                while (stack.Count > 0 && stack.Peek().indent >= indent) stack.Pop();
                if (stack.Count > 0)
                {
                    d.name = head;
                    stack.Peek().children.Add(d);
                }
                else
                {
                    string[] words = head.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    d.type = words[0];
                    if (words.Length > 2 && !line.Contains(":") && !words[2].StartsWith("@") && words[2] != "=")
                    {
                        foreach (string w in words.Skip(1)) decls[Key(w)] = new Decl { type = d.type, name = w };
                        continue;
                    }
                    d.name = string.Join(" ", words.Skip(1));
                    decls[Key(d.name)] = d;
                }
                stack.Push(d);
            }
        }

        static string Key(string nameWithExtras) => nameWithExtras.Split(' ', '{')[0];
        static string ShortName(string key) => Path.GetFileNameWithoutExtension(key.Split('/').Last());

        public T Load<T>(string name) where T : Object => Get(name, typeof(T), false) as T;

        /// <summary>Every asset of this list whose declared type is the given one (or, for GameObjects, that carries it).</summary>
        public IEnumerable<T> All<T>() where T : Object
        {
            foreach (Decl d in decls.Values.Where(d => d.type != Template).ToList())
            {
                Type declared = FindType(d.type);
                if (typeof(T).IsAssignableFrom(declared)) yield return (T)Get(Key(d.name), declared, false);
                else if (declared == typeof(GameObject) && typeof(Component).IsAssignableFrom(typeof(T))
                         && Get(Key(d.name), declared, false) is GameObject go && go.GetComponent<T>() is T c) yield return c;
            }
        }

        Object Get(string name, Type type, bool blankIfMissing)
        {
            if (built.TryGetValue(name, out Object o)) return type.IsInstanceOfType(o) ? o : null;
            if (!decls.TryGetValue(name, out Decl d))
            {
                if (!blankIfMissing) return null;
                d = new Decl { type = type.Name, name = name, header = "" };
            }
            Type declared = FindType(d.type);
            if (!type.IsAssignableFrom(declared)) return null;
            Object made = declared == typeof(GameObject) ? BuildGameObject(d) : BuildAsset(d, declared);
            return made;
        }

        Object BuildAsset(Decl d, Type type)
        {
            string key = Key(d.name);
            // Sprites here are a blank 4×4 texture and materials have no shader, unlike assets
            // Unity loads, which carry their imported image and shader.
            Object o = type == typeof(Material) ? new Material((Shader)null)
                : type == typeof(Sprite) ? Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f))
                : typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type)
                : (Object)Activator.CreateInstance(type, true);
            o.name = ShortName(key);
            built[key] = o;
            int brace = d.name.IndexOf('{');
            if (brace >= 0)
                foreach (var (k, v) in Fields(d.name.Substring(brace))) Assign(o, k, v, null);
            return o;
        }

        GameObject BuildGameObject(Decl d)
        {
            string[] words = d.name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string key = words[0];
            GameObject root;
            int eq = Array.IndexOf(words, "=");
            if (eq >= 0)
            {
                var template = (GameObject)Get(words[eq + 1], typeof(GameObject), false);
                root = Cloner.Clone(template, out _);
            }
            else root = new GameObject(ShortName(key));
            root.name = ShortName(key);
            Host.MarkAsset(root);
            built[key] = root;
            var pending = new List<(Component, string)>();
            Shape(root, d, words, pending);
            foreach (var (c, fields) in pending)
                foreach (var (k, v) in Fields(fields)) Assign(c, k, v, root);
            return root;
        }

        void Shape(GameObject go, Decl d, string[] words, List<(Component, string)> pending)
        {
            foreach (string w in words.Skip(1).Where(w => w.StartsWith("@"))) go.layer = Layers.Parse(w.Substring(1));
            var used = new HashSet<Component>();
            foreach (string token in Tokens(d.header))
            {
                int brace = token.IndexOf('{');
                Type t = FindType(brace >= 0 ? token.Substring(0, brace) : token);
                Component c = go.components.FirstOrDefault(x => x.GetType() == t && !used.Contains(x)) ?? go.AddComponent(t);
                used.Add(c);
                if (brace >= 0) pending.Add((c, token.Substring(brace)));
            }
            foreach (Decl child in d.children)
            {
                string[] cw = child.name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Transform existing = go.transform.Find(cw[0]);
                GameObject cgo = existing ? existing.gameObject : new GameObject(cw[0]);
                if (!existing) cgo.transform.SetParent(go.transform, false);
                Shape(cgo, child, cw, pending);
            }
        }

        static IEnumerable<string> Tokens(string header)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= header.Length; i++)
            {
                if (i == header.Length || (header[i] == ' ' && depth == 0))
                {
                    if (i > start) yield return header.Substring(start, i - start);
                    start = i + 1;
                }
                else if (header[i] == '{') depth++;
                else if (header[i] == '}') depth--;
            }
        }

        static IEnumerable<(string, string)> Fields(string braced) =>
            braced.Trim('{', '}').Split(';').Where(p => p.Contains("="))
                .Select(p => (p.Substring(0, p.IndexOf('=')).Trim(), p.Substring(p.IndexOf('=') + 1).Trim()));

        void Assign(object target, string key, string value, GameObject root)
        {
            if (target is ChildLocator locator && key == "children")
            {
                locator.transformPairs = value.Split(',').Select(n => new ChildLocator.NameTransformPair { name = n, transform = FindDeep(root.transform, n) }).ToArray();
                return;
            }
            if (target is ItemDisplayRuleSet idrs && key == "rules")
            {
                // Key>DisplayPrefab@ChildName, comma-separated (a display's own name may hold a comma)
                idrs.keyAssetRuleGroups = Regex.Matches(value, @"(\w+)>([^@]+)@(\w+)").Cast<Match>().Select(m => new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = Get(m.Groups[1].Value, typeof(ScriptableObject), false),
                    displayRuleGroup = new DisplayRuleGroup { rules = new[] { new ItemDisplayRule { followerPrefab = (GameObject)Get(m.Groups[2].Value, typeof(GameObject), true), childName = m.Groups[3].Value, localScale = Vector3.one } } }
                }).ToArray();
                return;
            }
            if (target is Material material && key.StartsWith("_"))
            {
                float[] f = value.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (f.Length == 1) material.SetFloat(key, f[0]); else material.SetColor(key, new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f));
                return;
            }
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(key, all | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                PropertyInfo p = t.GetProperty(key, all | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            throw new InvalidDataException($"placeholder: {target.GetType().Name} has no member '{key}'");
        }

        object Convert(string v, Type t, GameObject root)
        {
            var inv = CultureInfo.InvariantCulture;
            float[] Floats() => v.Split(',').Select(s => float.Parse(s, inv)).ToArray();
            if (t == typeof(string)) return v;
            if (t == typeof(bool)) return bool.Parse(v);
            if (t == typeof(int)) return int.Parse(v, inv);
            if (t == typeof(uint)) return uint.Parse(v, inv);
            if (t == typeof(float)) return float.Parse(v, inv);
            if (t.IsEnum) return Enum.Parse(t, v.Replace('|', ','));
            if (t == typeof(Vector3)) { float[] f = Floats(); return new Vector3(f[0], f[1], f[2]); }
            if (t == typeof(Color)) { float[] f = Floats(); return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f); }
            if (t == typeof(Bounds)) { float[] f = Floats(); return new Bounds(new Vector3(f[0], f[1], f[2]), new Vector3(f[3], f[4], f[5])); }
            if (t == typeof(EntityStates.SerializableEntityStateType)) return new EntityStates.SerializableEntityStateType(FindType(v));
            if (t.IsArray) return ToArray(v.Split(',').Select(s => Convert(s, t.GetElementType(), root)), t.GetElementType());
            if (t == typeof(Transform)) return FindDeep(root.transform, v);
            if (typeof(Component).IsAssignableFrom(t)) return FindDeep(root.transform, v)?.GetComponent(t);
            if (t == typeof(GameObject)) return root && FindDeep(root.transform, v) is Transform tr ? tr.gameObject : Get(v, t, true);
            if (typeof(Object).IsAssignableFrom(t)) return Get(v, t, true);
            throw new InvalidDataException("placeholder: cannot read a " + t.Name);
        }

        static Array ToArray(IEnumerable<object> items, Type element)
        {
            object[] list = items.ToArray();
            Array a = Array.CreateInstance(element, list.Length);
            for (int i = 0; i < list.Length; i++) a.SetValue(list[i], i);
            return a;
        }

        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t.children) { Transform f = FindDeep(c, name); if (f) return f; }
            return null;
        }

        /// <summary>A GameObject that is only copied by others (`= Name`), never served as a game asset.</summary>
        const string Template = "Template";

        static Type FindType(string name)
        {
            if (name == Template) return typeof(GameObject);
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                foreach (Type t in typeof(Placeholders).Assembly.GetTypes().Where(t => t.IsPublic || t.IsNestedPublic))
                {
                    types[t.FullName.Replace('+', '.')] = t;
                    if (!types.ContainsKey(t.Name)) types[t.Name] = t;
                }
            }
            return types.TryGetValue(name, out Type found) ? found : throw new InvalidDataException("placeholder: unknown type " + name);
        }
    }
}
