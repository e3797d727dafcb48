// Stand-in of the Unity engine's player loop, for building and running the project outside Unity.
// Engine.RunFrames is the one call a host (the example, the tests) uses to play frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static float fixedAccumulator;

        /// <summary>Application.isPlaying; the host sets it false to run the code as the editor does.</summary>
        public static bool IsPlaying = true;
        /// <summary>Objects the editor has selected (OnDrawGizmosSelected runs for them in edit-mode frames).</summary>
        public static readonly List<GameObject> Selection = new List<GameObject>();

        public static IEnumerable<GameObject> AllGameObjects() => gameObjects.Where(g => !g.destroyed).ToArray();

        /// <summary>Destroys every object and clears the loop's state, time and logs (a new empty scene).</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parent == null) go.DestroyNow();
            gameObjects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear(); Selection.Clear();
            fixedAccumulator = 0; IsPlaying = true;
            Time.Reset();
            Debug.Logs.Clear();
            Input.Reset();
            Gizmos.DrawCalls = 0;
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-in areas clear their static state here.</summary>
        public static event Action ResetHooks;

        internal static void Register(GameObject go) => gameObjects.Add(go);
        internal static void Unregister(GameObject go) => gameObjects.Remove(go);

        static bool RunsNow(Component c) => IsPlaying || c.GetType().GetCustomAttribute<ExecuteInEditMode>(true) != null
                                                        || c.GetType().GetCustomAttribute<ExecuteAlways>(true) != null;

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy) return;
            Awaken(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!RunsNow(mb)) return;
            if (!mb.awakened)
            {
                mb.awakened = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Run(mb, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (var t in go.transform.SelfAndDescendants(true).ToArray())
            {
                // An object below an inactive child stays inactive, and gets no messages.
                if (!ActiveUpTo(t, go.transform)) continue;
                foreach (var c in t.gameObject.components.ToArray().OfType<MonoBehaviour>())
                {
                    if (active)
                    {
                        if (!c.awakened) { Awaken(c); continue; }
                        if (c.enabled) Messages.Run(c, "OnEnable");
                    }
                    else if (c.awakened)
                    {
                        if (c.enabled) Messages.Run(c, "OnDisable");
                        StopAllCoroutines(c);
                    }
                }
            }
        }

        static bool ActiveUpTo(Transform t, Transform top)
        {
            for (; t != top; t = t.parent)
                if (!t.gameObject.activeSelf) return false;
            return true;
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (!(obj is GameObject) && !(obj is Component)) { obj.DestroyNow(); return; }
            pendingDestroys.Add((obj, Time.time + t));
        }

        static MonoBehaviour[] Live() => gameObjects.Where(g => !g.destroyed && g.activeInHierarchy)
            .SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>()
            .Where(b => !b.destroyed && b.enabled && b.awakened && b.gameObject.activeInHierarchy).ToArray();

        static bool Runnable(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && RunsNow(b);

        /// <summary>As in Unity, Start runs once, just before any of the update messages reach the behaviour.</summary>
        static void StartIfNeeded(MonoBehaviour b)
        {
            if (b.started) return;
            b.started = true;
            Messages.Send(b, "Start");
        }

        static void Call(string message)
        {
            foreach (var b in Live())
            {
                if (!Runnable(b)) continue;
                StartIfNeeded(b);
                if (Runnable(b)) Messages.Run(b, message);
            }
        }

        /// <summary>Plays frames: Start, FixedUpdate steps, Update, coroutines, Invoke, LateUpdate, end of frame,
        /// deferred destroys. With IsPlaying false only [ExecuteInEditMode]/[ExecuteAlways] components update, and
        /// gizmo messages run as in the editor.</summary>
        public static void RunFrames(int frames = 1, float deltaTime = 1f / 60f)
        {
            for (int f = 0; f < frames; f++)
            {
                Time.deltaTime = deltaTime;
                foreach (var b in Live())
                    if (Runnable(b)) StartIfNeeded(b);

                if (IsPlaying)
                {
                    fixedAccumulator += deltaTime;
                    while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
                    {
                        fixedAccumulator -= Time.fixedDeltaTime;
                        // Time.deltaTime still holds the frame step here and Time.time the
                        // previous frame's time, whereas inside FixedUpdate Unity returns
                        // fixedDeltaTime and fixedTime.
                        Call("FixedUpdate");
                        StepCoroutines(Phase.FixedUpdate);
                    }
                }
                Time.time += deltaTime;
                Time.frameCount++;

                // With IsPlaying false this reaches the [ExecuteInEditMode]/[ExecuteAlways]
                // behaviours on each played frame, while Unity's editor calls their Update only
                // when something in the scene changes.
                Call("Update");
                StepCoroutines(Phase.Update);
                RunInvokes();
                Call("LateUpdate");
                // Gizmo messages run only in edit-mode frames here, while Unity's editor also
                // calls OnDrawGizmos in play mode when gizmos are shown.
                if (!IsPlaying)
                {
                    foreach (var b in AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()))
                        if (b.enabled) Messages.Run(b, "OnDrawGizmos");
                    foreach (var go in Selection.Where(g => g != null).ToArray())
                        foreach (var b in go.GetComponents<MonoBehaviour>())
                            if (b.enabled) Messages.Run(b, "OnDrawGizmosSelected");
                }
                StepCoroutines(Phase.EndOfFrame);
                RunDestroys();
                Input.EndFrame();
            }
        }

        static void RunDestroys()
        {
            foreach (var d in pendingDestroys.ToArray())
            {
                if (d.time > Time.time + 1e-6f) continue;
                pendingDestroys.Remove(d);
                if (d.obj) d.obj.DestroyNow();
            }
        }

        // ---- coroutines ----
        enum Phase { Update, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) { if (co != null) Finish(co); }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToArray()) Finish(co);
        }
        static void Finish(Coroutine co) { co.done = true; coroutines.Remove(co); }

        /// <summary>Runs the coroutine until its next real wait.</summary>
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitStart = Time.time;
                co.waitFrame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            switch (co.wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForSeconds w: return phase == Phase.Update && Time.time >= co.waitStart + w.seconds - 1e-5f;
                case AsyncOperation op: return phase == Phase.Update && op.isDone;
                default: return phase == Phase.Update && Time.frameCount > co.waitFrame;
            }
        }

        static void StepCoroutines(Phase phase)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner is MonoBehaviour mb && (!mb || !mb.gameObject.activeInHierarchy)) { Finish(co); continue; }
                if (Ready(co, phase)) Advance(co);
            }
        }

        // ---- Invoke ----
        class InvokeEntry { public MonoBehaviour owner; public string method; public float time; }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
            => invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay });

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.time > Time.time + 1e-5f) continue;
                invokes.Remove(inv);
                if (inv.owner) Messages.Send(inv.owner, inv.method);
            }
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitStart;
        internal int waitFrame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public partial class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone can be set by the host, and Complete exists only in this stub; in Unity isDone is
        /// read-only and the engine sets it when the operation ends.
        /// </summary>
        public bool isDone { get; set; }
        public void Complete() { isDone = true; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        internal static void Reset() { time = 0; frameCount = 0; deltaTime = 1f / 60f; }
    }

    public static class Application
    {
        public static bool isPlaying => Engine.IsPlaying;
        /// <summary>
        /// isEditor is fixed at false, even in the frames the host plays as the editor, while Unity
        /// gives true in the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// A fixed folder under the system temp path is used here; Unity builds this path per
        /// platform from the company and product names.
        /// </summary>
        public static string persistentDataPath => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-standin");
    }

    /// <summary>
    /// Unity's LogType also has Assert, between Error and Warning, so the numeric values of
    /// Warning, Log and Exception differ from Unity's.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Everything logged, for the host to read.</summary>
        public static readonly List<(LogType type, string message)> Logs = new List<(LogType, string)>();
        /// <summary>When true, logs are also written to the console.</summary>
        public static bool Echo;
        static void Add(LogType t, object m)
        {
            var s = m?.ToString() ?? "Null";
            Logs.Add((t, s));
            if (Echo) Console.WriteLine("[" + t + "] " + s);
        }
        public static void Log(object message) => Add(LogType.Log, message);
        public static void LogWarning(object message) => Add(LogType.Warning, message);
        public static void LogError(object message) => Add(LogType.Error, message);
        public static void LogException(Exception e) => Add(LogType.Exception, e);
    }
}
