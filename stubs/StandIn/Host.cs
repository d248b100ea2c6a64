// The stand-in host's own frame loop and trace: it plays the engine's part (lifecycle messages, fixed steps,
// physics, delayed destruction) and records what the engine would draw or play as one line each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Trace
    {
        public static readonly List<string> Lines = new List<string>();
        /// <summary>Also echoed to the console when set (the example sets it).</summary>
        public static bool Echo;

        public static void Write(string line)
        {
            string stamped = $"[{Time.time,7:F2}] {line}";
            Lines.Add(stamped);
            if (Echo) Console.WriteLine(stamped);
        }

        public static string Name(Object o) => o ? o.name : "null";
        public static string F(Vector3 v) => $"({v.x:F2},{v.y:F2},{v.z:F2})";
    }

    public static class Host
    {
        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        internal static readonly HashSet<GameObject> constructing = new HashSet<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs once per frame after LateUpdate, for the stand-in game's own per-frame work.</summary>
        public static event Action afterFrame;
        /// <summary>The fixed steps each frame runs: more than one when frames are slow.</summary>
        public static int fixedStepsPerFrame = 1;

        internal static void Register(GameObject go) { constructing.Remove(go); all.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects() => all.Where(g => !g.destroyed).ToList();

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) Awaken(c);
            foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || c.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb) live.Add(mb);
                Send(b, "Awake");
            }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activate(go);
            else if (!now && wasActive) Deactivate(go);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
                if (b.enabledCalled) { b.enabledCalled = false; Send(b, "OnDisable"); }
            foreach (Transform child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void EnableChanged(Behaviour b)
        {
            if (b.enabled && !b.enabledCalled) { b.enabledCalled = true; Send(b, "OnEnable"); }
            else if (!b.enabled && b.enabledCalled) { b.enabledCalled = false; Send(b, "OnDisable"); }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => pendingDestroy.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                all.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject, whereas Unity refuses
                // to destroy a Transform component and only logs an error.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.enabledCalled) { b.enabledCalled = false; Send(b, "OnDisable"); }
                if (b.awoken) Send(b, "OnDestroy");
                if (b is MonoBehaviour mb) live.Remove(mb);
            }
            c.destroyed = true;
        }

        static void FlushDestroy()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time + 1e-4f).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time + 1e-4f);
            foreach (var (obj, _) in due) DestroyNow(obj);
        }

        /// <summary>Sends a message to a behaviour, as the engine does: exceptions are logged and play goes on.</summary>
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            Type t = b.GetType();
            if (!messages.TryGetValue((t, message), out MethodInfo m))
            {
                for (Type k = t; k != null && m == null; k = k.BaseType)
                    m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                messages[(t, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Trace.Write($"[Error  : Unity Log] {t.Name}.{message}: {e.InnerException}"); }
        }

        static IEnumerable<MonoBehaviour> Running() => live
            .Where(b => !b.destroyed && b.isActiveAndEnabled)
            .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0)
            .ToList();

        static void RunStarts()
        {
            foreach (MonoBehaviour b in Running().Where(b => !b.started).ToList())
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        /// <summary>
        /// One frame: its fixed steps (FixedUpdate, physics) then Update, coroutines and LateUpdate. What is destroyed
        /// goes after the fixed steps and at the frame's end.
        /// </summary>
        public static void Step()
        {
            // Each frame lasts exactly its fixed steps here: deltaTime is fixedDeltaTime times
            // fixedStepsPerFrame, and Time.time is set to Time.fixedTime, so Update reads the same
            // time as the last FixedUpdate. In Unity the frame time varies on its own, and Update
            // reads the frame's time rather than the fixed time.
            Time.deltaTime = Time.fixedDeltaTime * fixedStepsPerFrame;
            for (int i = 0; i < fixedStepsPerFrame; i++)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                RunStarts();
                foreach (MonoBehaviour b in Running()) if (b.isActiveAndEnabled) Send(b, "FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
            }
            FlushDestroy();
            RunStarts();
            foreach (MonoBehaviour b in Running()) if (b.isActiveAndEnabled) Send(b, "Update");
            // Only active and enabled behaviours have their coroutines stepped, so the coroutines
            // of a behaviour that is disabled on an active GameObject stop advancing here. Unity
            // keeps running them until the behaviour is destroyed or its GameObject is
            // deactivated.
            foreach (MonoBehaviour b in Running())
            {
                foreach (Coroutine c in b.coroutines.ToList()) c.Step();
                b.coroutines.RemoveAll(c => c.done);
            }
            foreach (MonoBehaviour b in Running()) if (b.isActiveAndEnabled) Send(b, "LateUpdate");
            afterFrame?.Invoke();
            FlushDestroy();
            Input.EndFrame();
        }

        /// <summary>Plays frames for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Unloads the scene: every object not kept by DontDestroyOnLoad, and not an asset, is destroyed.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in all.Where(g => !g.destroyed && !g.isAsset && !g.persistent && !g.transform.parent).ToList())
                DestroyNow(go);
        }

        /// <summary>Marks a GameObject as an asset (a prefab or a loaded asset): nothing under it runs.</summary>
        public static void MarkAsset(GameObject go)
        {
            bool was = go.activeInHierarchy;
            go.isAsset = true;
            ActivationChanged(go, was);
        }
    }
}
