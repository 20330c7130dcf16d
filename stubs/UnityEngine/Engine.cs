// Stand-in for the Unity engine: the player loop (messages, frames, coroutines, scenes) and the
// engine's static services (Time, Application, Input, Debug).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine.PlayerLoop
{
    /// <summary>What the Unity player does for the host: builds scenes, sends messages and runs the frames.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<Object> pendingDestroys = new();
        static readonly List<Component> pendingStarts = new(), updaters = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(GameObject target, string method)> animationEvents = new();
        static readonly Dictionary<string, Action> scenes = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        static readonly MainThreadContext context = new();
        static string pendingScene;
        static AsyncOperation pendingLoad;
        static bool building;
        internal static int frameCount;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Keeps a hierarchy out of every scene, as a prefab asset: it gets no messages and survives scene loads.</summary>
        public static GameObject MakePrefab(GameObject prefab)
        {
            roots.Remove(prefab);
            prefab.asset = true;
            return prefab;
        }

        /// <summary>Every GameObject of the scenes, parents before their children.</summary>
        public static IEnumerable<GameObject> AllObjects() => roots.ToList().SelectMany(Hierarchy);

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var go in Hierarchy(child.gameObject))
                    yield return go;
        }

        public static void LoadScene(string name)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var root in roots.Where(r => !r.kept).ToList())
                DestroyNow(root);
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            foreach (var root in roots.ToList())
                Activate(root);
            ProcessDestroys();
        }

        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            return pendingLoad = new AsyncOperation();
        }

        /// <summary>One frame: async continuations, Starts, Updates, coroutines, animation events, LateUpdates, destroys, scene load.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frameCount++;
            context.Drain();

            var starts = pendingStarts.ToList();
            pendingStarts.Clear();
            foreach (var c in starts.Where(c => c && c.enabled && !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }

            foreach (var c in updaters.ToList().Where(c => c && c.enabled && c.started))
                Send(c, "Update");

            foreach (var co in coroutines.ToList())
                Resume(co);
            coroutines.RemoveAll(co => co.done);

            var events = animationEvents.ToList();
            animationEvents.Clear();
            foreach (var (target, method) in events.Where(e => e.target && e.target.activeInHierarchy))
                foreach (var c in target.components.ToList())
                    Send(c, method);

            foreach (var c in updaters.ToList().Where(c => c && c.enabled && c.started))
                Send(c, "LateUpdate");

            ProcessDestroys();
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadScene(name);
                pendingLoad.isDone = true;
            }
            foreach (var c in updaters.Where(c => !c || !c.enabled)) c.listed = false;
            updaters.RemoveAll(c => !c.listed);
            Time.time += Time.deltaTime;
        }

        /// <summary>Calls a message (Awake, Update, OnValidate...) by name, public or not, and logs what it throws.</summary>
        public static void Send(Component target, string message)
        {
            var method = Message(target.GetType(), message);
            if (method == null) return;
            // A Start or other message written as an IEnumerator is only called here and its
            // enumerator dropped, so its body never runs, unlike Unity, which runs such a Start as
            // a coroutine.
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var method)) return method;
            for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = typeof(MonoBehaviour).IsAssignableFrom(type) ? method : null;
        }

        internal static void Activate(GameObject go)
        {
            if (building || go.destroyed || !go.activeInHierarchy || go.transform.Root.gameObject.asset) return;
            foreach (var c in go.components.ToList())
            {
                if (!c.awoken)
                {
                    c.awoken = true;
                    Send(c, "Awake");
                }
                if (c.enabled || c.destroyed || !go.activeInHierarchy) continue;
                c.enabled = true;
                Send(c, "OnEnable");
                if (!c.started) pendingStarts.Add(c);
                if (!c.listed && (Message(c.GetType(), "Update") ?? Message(c.GetType(), "LateUpdate")) != null)
                {
                    c.listed = true;
                    updaters.Add(c);
                }
            }
            foreach (Transform child in go.transform)
                Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.Where(c => c.enabled))
            {
                c.enabled = false;
                Send(c, "OnDisable");
                foreach (var co in coroutines.Where(co => co.owner == c)) co.done = true;
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy) Deactivate(go);
            go.transform.parent = null;
            roots.Remove(go);
            foreach (var each in Hierarchy(go))
            {
                each.destroyed = true;
                foreach (var c in each.components) c.destroyed = true;
            }
        }

        static void ProcessDestroys()
        {
            var pending = pendingDestroys.ToList();
            pendingDestroys.Clear();
            foreach (var obj in pending)
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c && !c.destroyed)
                {
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
        }

        /// <summary>Sends OnApplicationQuit to every active script.</summary>
        internal static void Quit()
        {
            foreach (var c in AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components).ToList())
                Send(c, "OnApplicationQuit");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static void Resume(Coroutine co)
        {
            if (co.done || co.lastFrame == frameCount || !co.owner || !co.owner.enabled) return;
            // Any other yielded value, a nested IEnumerator included, waits only one frame here,
            // unlike Unity, which runs a yielded IEnumerator as a nested coroutine and waits for
            // it to finish.
            switch (co.waitFor)
            {
                case WaitForSeconds _ when Time.time < co.resumeAt:
                case Coroutine inner when !inner.done:
                case AsyncOperation operation when !operation.isDone:
                    return;
            }
            co.lastFrame = frameCount;
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            co.waitFor = co.routine.Current;
            if (co.waitFor is WaitForSeconds wait) co.resumeAt = Time.time + wait.seconds;
        }

        internal static void QueueAnimationEvent(GameObject target, string method) => animationEvents.Add((target, method));

        /// <summary>Runs what await posts back to the main thread, as Unity's synchronization context does.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            internal void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.callback(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.PlayerLoop;

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal volatile bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        volatile bool finished;
        public bool isDone { get => finished; internal set => finished = value; }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed constant in this stub, unlike Unity, where deltaTime is a read-only property
        /// measured each frame.
        /// </summary>
        public const float deltaTime = 0.02f;
        public static float time { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Settable and "." by default in this stub, unlike Unity, where it is read-only and points
        /// at a per-platform folder.
        /// </summary>
        public static string persistentDataPath { get; set; } = ".";
        /// <summary>
        /// Stored only: nothing in this stub reads it, unlike Unity, where it sets the frame
        /// pacing.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static event Action quitting;

        public static void Quit()
        {
            // Sends the messages, raises quitting and then returns to the caller, unlike a Unity
            // player, which exits.
            Engine.Quit();
            quitting?.Invoke();
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Stored only here, unlike Unity, where it makes frames wait for vertical sync.
        /// </summary>
        public static int vSyncCount { get; set; }
    }

    public static class Input
    {
        /// <summary>Keys the host holds down for the next frame.</summary>
        public static readonly HashSet<string> heldKeys = new();
        /// <summary>
        /// Settable by the host here, unlike Unity, where it can only be read.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// Looks the name up as given in the host's set, unlike Unity, which reads the real
        /// keyboard and throws on an unknown key name.
        /// </summary>
        public static bool GetKey(string name) => heldKeys.Contains(name);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Line(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Line(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Line(message));

        /// <summary>
        /// Keeps one line with the type, the message and the first stack frame, unlike Unity, which
        /// logs the full stack trace.
        /// </summary>
        public static void LogException(Exception exception) =>
            LogError($"{exception.GetType().Name}: {exception.Message} {exception.StackTrace?.Split('\n')[0].Trim()}");

        static string Line(object message) => (message?.ToString() ?? "Null").Replace('\n', ' ').Replace("\r", "");
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.PlayerLoop;

    public static class SceneManager
    {
        /// <summary>The scene is built at the end of the frame by the builder the host registered.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestScene(sceneName);
    }
}
