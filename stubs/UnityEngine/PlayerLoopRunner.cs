// Stand-in for Unity's player loop (Unity engine): the live objects, the messages called by name (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Invoke timers, Awaitable continuations, end-of-frame Destroy and the scene reload. The start program drives it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        /// <summary>Set when Application.Quit was allowed by every wantsToQuit handler; the start stops the loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The name SceneManager.GetActiveScene() reports.</summary>
        public static string SceneName { get; set; } = "Game";

        /// <summary>Called by SceneManager.LoadScene, after the scene's objects (all but DontDestroyOnLoad ones) are destroyed, to create them again.</summary>
        public static Action<Scene> SceneReload { get; set; }

        internal static bool sceneLoadRequested;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
        static readonly List<Type> types = new List<Type>();
        static readonly Dictionary<Type, List<Type>> matches = new Dictionary<Type, List<Type>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // ---- frames ----
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) RunFrame();
        }

        public static void RunFrame()
        {
            EnsureContext();
            Time.frameCount++;
            Time.timeD += Time.frameStep * Time.timeScale;
            behaviours.RemoveAll(b => b.destroyed);
            RunStarts();
            Time.inFixedUpdate = true;
            while (Time.Reached(Time.fixedTimeD + Time.fixedDeltaTime))
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            Time.inFixedUpdate = false;
            RunStarts();
            Broadcast("Update");
            RunPosted();
            Awaitable.Tick();
            RunInvokes();
            foreach (var c in coroutines.ToArray()) if (c.Ready) c.Step();
            Broadcast("LateUpdate");
            Awaitable.EndOfFrame();
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 100; guard++)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (sceneLoadRequested)
            {
                sceneLoadRequested = false;
                DestroyRoots(false);
                SceneReload?.Invoke(SceneManager.GetActiveScene());
            }
        }

        /// <summary>Destroys every object, assets too, and clears the loop's queues and clock (for tests).</summary>
        public static void Reset()
        {
            DestroyRoots(true);
            foreach (var list in byType.Values) foreach (var c in list) c.destroyed = true; // the prefab-like assets
            byType.Clear(); types.Clear(); matches.Clear(); behaviours.Clear();
            coroutines.Clear(); pendingDestroy.Clear(); invokes.Clear(); pendingStart.Clear();
            Awaitable.Clear();
            while (posted.TryDequeue(out _)) { }
            Time.frameCount = 0; Time.timeD = Time.fixedTimeD = 0; Time.timeScale = 1f;
            Input.Clear();
            QuitRequested = sceneLoadRequested = false;
        }

        static void DestroyRoots(bool all)
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in Find(typeof(GameObject), true))
                if (go.transform.parentRaw == null && (all || !go.dontDestroyOnLoad)) roots.Add(go);
            foreach (var go in roots) DestroyNow(go);
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                    if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (!b.started || b.destroyed || !b.isActiveAndEnabled) continue;
                var m = FindMethod(b.GetType(), message);
                if (m != null) Call(b, m);
            }
        }

        // ---- messages ----
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (Type t = type; t != null && !IsCoreType(t) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return methods[(type, name)] = found;
        }

        internal static bool IsCoreType(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);

        static void Call(Component c, MethodInfo m)
        {
            try
            {
                object result = m.Invoke(c, null);
                // Here any message that returns an IEnumerator runs as a coroutine. Unity allows
                // this for Start but refuses it for Update, FixedUpdate and LateUpdate.
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Send(Component c, string message)
        {
            var m = FindMethod(c.GetType(), message);
            if (m != null) Call(c, m);
        }

        internal static void Awaken(Component c)
        {
            if (c.awoken || c.destroyed) return;
            EnsureContext();
            c.awoken = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabledRaw && !c.destroyed && c.gameObject.activeInHierarchy) CallOnEnable(b);
        }

        internal static void CallOnEnable(Behaviour b)
        {
            if (b.enableCalled) return;
            b.enableCalled = true;
            Send(b, "OnEnable");
            if (!b.started) pendingStart.Add(b);
        }

        internal static void CallOnDisable(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Send(b, "OnDisable");
        }

        // ---- activation ----
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy == wasActive) return;
            if (wasActive) Walk(go, Deactivate); else Activate(go);
        }

        internal static void Activate(GameObject go)
        {
            if (go.activeInHierarchy) Walk(go, g =>
            {
                foreach (var c in g.components.ToArray())
                {
                    if (!g.activeInHierarchy) return;
                    if (!c.awoken) Awaken(c);
                    else if (c is Behaviour b && b.enabledRaw && !b.destroyed) CallOnEnable(b);
                }
            });
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is Behaviour b) CallOnDisable(b);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
        }

        static void Walk(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfRaw) Walk(child.gameObject, action);
        }

        // ---- destroy ----
        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.dying) return;
            obj.dying = true;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Collect(go, tree);
                foreach (var g in tree)
                    if (g.activeInHierarchy) foreach (var c in g.components.ToArray()) if (c is Behaviour b) CallOnDisable(b);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray()) if (c.awoken && !c.dying) { c.dying = true; Send(c, "OnDestroy"); }
                go.transform.AttachTo(null);
                foreach (var g in tree)
                {
                    foreach (var c in g.components) Kill(c);
                    g.destroyed = true;
                }
            }
            else if (obj is Transform)
                Debug.LogError("Destroying a Transform is not allowed; destroy its GameObject instead.");
            else if (obj is Component c)
            {
                if (c is Behaviour b) CallOnDisable(b);
                if (c.awoken) Send(c, "OnDestroy");
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            go.dying = true;
            foreach (var child in go.transform.children) Collect(child.gameObject, tree);
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            Unregister(c);
            if (c is MonoBehaviour mb)
            {
                foreach (var co in coroutines.ToArray()) if (co.owner == (object)mb) co.Stop();
                invokes.RemoveAll(i => i.owner == (object)mb);
            }
        }

        // ---- the live objects ----
        internal static void Register(Component c)
        {
            Type t = c.GetType();
            if (!byType.TryGetValue(t, out var list))
            {
                byType[t] = list = new List<Component>();
                types.Add(t);
                matches.Clear();
            }
            list.Add(c);
            if (c is Behaviour b) behaviours.Add(b);
        }

        internal static void Unregister(Component c)
        {
            if (byType.TryGetValue(c.GetType(), out var list)) list.Remove(c);
        }

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            bool gameObjects = type == typeof(GameObject);
            Type key = gameObjects ? typeof(Transform) : type;
            if (!matches.TryGetValue(key, out var keyTypes))
                matches[key] = keyTypes = types.FindAll(key.IsAssignableFrom);
            foreach (var t in keyTypes.ToArray())
                foreach (var c in byType[t].ToArray())
                    if (!c.destroyed && (includeInactive ? !c.gameObject.IsAsset : c.gameObject.activeInHierarchy)) yield return gameObjects ? c.gameObject : c;
        }

        // ---- Invoke timers ----
        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.timeD + time, repeat = repeat });

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (!Time.Reached(e.due) || !invokes.Contains(e)) continue;
                if (e.repeat > 0f) e.due += e.repeat; else invokes.Remove(e);
                var m = e.method == null ? null : FindMethod(e.owner.GetType(), e.method);
                if (m == null) { Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.method} couldn't be called."); invokes.Remove(e); }
                else Call(e.owner, m);
            }
        }

        // ---- the loop thread: continuations of awaited Tasks come back to it ----
        static readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        static readonly LoopContext context = new LoopContext();
        static int loopThread = -1;

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            /// <summary>
            /// Runs the callback at once on the calling thread, even away from the loop thread.
            /// From another thread, Unity's context instead queues the call and waits for the main
            /// thread to run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        internal static bool OnLoopThread => Environment.CurrentManagedThreadId == loopThread;
        internal static void Post(Action action) => posted.Enqueue((_ => action(), null));

        internal static void EnsureContext()
        {
            if (SynchronizationContext.Current == context) return;
            SynchronizationContext.SetSynchronizationContext(context);
            loopThread = Environment.CurrentManagedThreadId;
        }

        static void RunPosted()
        {
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var item); n--)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
