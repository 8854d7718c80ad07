// Stand-in for the game engine (UnityEngine): the player loop. This class is the stand-in's own API
// (the engine has no such class): the start and the tests step frames, load scenes, press keys and
// send pointer events through it. A frame: pending Awake/Start, Update, coroutines, the 2D physics
// pass, end-of-frame waits, destroys, scene activation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Seconds of unscaled time that one frame advances.</summary>
        public const float FrameStep = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        static int building;

        /// <summary>Every line that Debug.Log, print and Debug.LogError wrote, in order.</summary>
        public static readonly List<string> Log = new List<string>();
        public static int FrameCount { get; private set; }
        public static string ActiveScene { get; internal set; } = "";
        internal static bool IsBuilding { get { return building > 0; } }

        /// <summary>Awake and OnEnable wait while a layout is built, as they do while a scene loads.</summary>
        public static IDisposable Building() { building++; return new EndBuilding(); }
        sealed class EndBuilding : IDisposable { public void Dispose() { building--; } }

        public static void RegisterScene(string name, Action layout) { scenes[name] = layout; }
        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
        public static void PressKey(KeyCode key) { lock (keysPressed) keysPressed.Add(key); }

        internal static void Created(GameObject go) { lock (objects) objects.Add(go); }

        /// <summary>Destroys every object, coroutine and pending load, for a fresh start.</summary>
        public static void Reset()
        {
            DestroyNow(Roots().ToArray());
            lock (objects) objects.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            loads.Clear();
            touching.Clear();
            lock (Log) Log.Clear();
            Time.timeScale = 1;
            ActiveScene = "";
            SceneManager.ClearLoaded();
        }

        public static IEnumerable<GameObject> Roots()
        {
            lock (objects) return objects.Where(o => !o.destroyed && o.transform.parent == null).ToList();
        }

        /// <summary>The first live object with that name, active or not, in hierarchy order.</summary>
        public static GameObject Find(string name)
        {
            return Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }

        public static void Step()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            lock (keysPressed)
            {
                keysDown.Clear();
                keysDown.UnionWith(keysPressed);
                keysPressed.Clear();
            }
            foreach (var mb in Behaviours())
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            foreach (var mb in Behaviours())
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Send(mb, "Update");
            RunCoroutines(false);
            // Physics runs after Update and the coroutines. In Unity, FixedUpdate and a frame's
            // physics callbacks run before its Update.
            Physics();
            RunCoroutines(true);
            ApplyDestroys();
            ActivateScenes();
        }

        public static void Run(float seconds)
        {
            var end = Time.realtimeSinceStartup + seconds - FrameStep / 2;
            while (Time.realtimeSinceStartup < end) Step();
        }

        /// <summary>Steps frames until the condition holds or the seconds run out; says which.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            var end = Time.realtimeSinceStartup + maxSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= end) return false;
                Step();
            }
            return true;
        }

        /// <summary>A touch on the object: pointer enter, down, up, click and exit.</summary>
        public static void Click(GameObject target)
        {
            // Only the target's own components hear the events, with no raycast and no search up
            // the parents. Unity's event system hands each event to the nearest object up the
            // hierarchy that handles it.
            var data = new PointerEventData();
            foreach (var h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
            foreach (var h in target.GetComponents<IPointerDownHandler>()) h.OnPointerDown(data);
            foreach (var h in target.GetComponents<IPointerUpHandler>()) h.OnPointerUp(data);
            foreach (var h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
            foreach (var h in target.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
        }

        /// <summary>Calls the named method on every enabled script of every active object.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours())
                if (mb.isActiveAndEnabled && !mb.destroyed) Send(mb, message, args);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var root in Roots())
                if (root.activeInHierarchy) list.AddRange(root.GetComponentsInChildren<MonoBehaviour>());
            return list;
        }

        internal static bool Send(MonoBehaviour target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            MethodInfo method;
            lock (messages)
                if (!messages.TryGetValue(key, out method))
                {
                    for (var t = target.GetType(); method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                    messages[key] = method;
                }
            if (method == null) return false;
            try
            {
                var result = method.Invoke(target, args);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        /// <summary>Awake and OnEnable for what became active, OnDisable for what did not.</summary>
        internal static void Sync(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var component in go.components.ToList())
            {
                if (!(component is MonoBehaviour mb) || mb.destroyed) continue;
                if (go.activeInHierarchy && !mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.isActiveAndEnabled && mb.awoken && !mb.enableSent && !mb.destroyed)
                {
                    mb.enableSent = true;
                    Send(mb, "OnEnable");
                }
                else if (!mb.isActiveAndEnabled && mb.enableSent)
                {
                    // This also stops the script's coroutines when only the script is disabled.
                    // Unity stops coroutines when the object is deactivated, but disabling the
                    // script alone leaves them running.
                    mb.enableSent = false;
                    StopCoroutines(mb);
                    Send(mb, "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToList()) Sync(child.gameObject);
        }

        internal static void QueueDestroy(Object obj) { if (obj != null) lock (destroyQueue) destroyQueue.Add(obj); }

        static void ApplyDestroys()
        {
            List<Object> queue;
            lock (destroyQueue) { queue = destroyQueue.ToList(); destroyQueue.Clear(); }
            foreach (var obj in queue) DestroyNow(obj);
        }

        /// <summary>As the engine does: every script of the trees hears OnDisable, then OnDestroy, while the hierarchy still stands; then the objects go.</summary>
        static void DestroyNow(params Object[] objs)
        {
            var scripts = objs.Where(o => !o.destroyed).SelectMany(o => o is GameObject go ? go.GetComponentsInChildren<MonoBehaviour>(true) : o is MonoBehaviour mb ? new[] { mb } : new MonoBehaviour[0]).Distinct().ToList();
            foreach (var mb in scripts)
            {
                StopCoroutines(mb);
                if (mb.enableSent) { mb.enableSent = false; Send(mb, "OnDisable"); }
            }
            foreach (var mb in scripts) if (mb.awoken) Send(mb, "OnDestroy");
            foreach (var obj in objs) Remove(obj);
        }

        static void Remove(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Remove(child.gameObject);
                foreach (var c in go.components.ToList()) Remove(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
                lock (objects) objects.Remove(go);
                return;
            }
            if (obj is Component component && !(obj is Transform)) component.gameObject.components.Remove(component);
            obj.destroyed = true;
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner)) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (co.done || !co.routine.MoveNext()) { co.done = true; return; }
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogError(e);
                return;
            }
            co.wait = co.routine.Current;
            co.frame = FrameCount;
            co.start = co.wait is WaitForSecondsRealtime ? Time.realtimeSinceStartup : Time.time;
            if (co.wait is IEnumerator nested) co.wait = StartCoroutine(co.owner, nested);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed) { co.done = true; continue; }
                if ((co.wait is WaitForEndOfFrame) != endOfFrame) continue;
                if (Ready(co)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds w: return Time.time >= co.start + w.seconds;
                case WaitForSecondsRealtime w: return Time.realtimeSinceStartup >= co.start + w.seconds;
                case WaitForEndOfFrame _: return true;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction c: return !c.keepWaiting;
                default: return co.frame < FrameCount;
            }
        }

        // 2D physics

        static void Physics()
        {
            // Only enabled BoxCollider2D components take part, and no Rigidbody2D is needed. Unity
            // counts other collider shapes too, and sends contact messages only when at least one
            // of the two colliders has a Rigidbody2D.
            var colliders = Roots()
                .Where(r => r.activeInHierarchy)
                .SelectMany(r => r.GetComponentsInChildren<BoxCollider2D>())
                .Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (a.destroyed || b.destroyed || !a.Overlaps(b)) continue;
                    Collider2D pair = a, other = b;
                    now.Add((pair, other));
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!touching.Contains((pair, other)))
                    {
                        if (trigger) { Tell(a, "OnTriggerEnter2D", b); Tell(b, "OnTriggerEnter2D", a); }
                        else { Tell(a, "OnCollisionEnter2D", new Collision2D(b)); Tell(b, "OnCollisionEnter2D", new Collision2D(a)); }
                    }
                    if (trigger) { Tell(a, "OnTriggerStay2D", b); Tell(b, "OnTriggerStay2D", a); }
                }
            // Pairs that stop overlapping get no message, and touching non-trigger pairs get no
            // stay message. Unity also sends OnTriggerExit2D, OnCollisionStay2D and
            // OnCollisionExit2D.
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Tell(Collider2D target, string message, object arg)
        {
            if (target.destroyed) return;
            foreach (var mb in target.gameObject.GetComponents<MonoBehaviour>())
                if (!mb.destroyed) Send(mb, message, arg);
        }

        // Scenes

        internal static AsyncOperation RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation { sceneName = name };
            loads.Add(op);
            return op;
        }

        static void ActivateScenes()
        {
            foreach (var op in loads.ToList())
            {
                if (op.progress < 0.9f) { op.progress = 0.9f; continue; }
                loads.Remove(op);
                LoadNow(op.sceneName);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        static void LoadNow(string name)
        {
            DestroyNow(Roots().Where(r => !r.kept).ToArray());
            List<GameObject> before;
            lock (objects) before = objects.ToList();
            using (Building()) scenes[name]();
            ActiveScene = name;
            List<GameObject> created;
            lock (objects) created = objects.Except(before).Where(o => o.transform.parent == null).ToList();
            foreach (var root in created) Sync(root);
            SceneManager.RaiseLoaded(new Scene(name));
        }
    }
}
