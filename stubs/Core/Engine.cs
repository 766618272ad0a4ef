// Stand-in for the Unity engine: the host API (Engine) - the player loop, object lifetime, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        internal const string DontDestroyScene = "DontDestroyOnLoad";

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string name, double due)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        static readonly List<(string scene, List<GameObject> created)> loads = new List<(string, List<GameObject>)>();
        static bool inEndOfFrame;

        /// <summary>True while Frame() runs.</summary>
        internal static bool InFrame { get; private set; }

        /// <summary>The scene that root objects created outside a load belong to: the first one loaded since the last single load.</summary>
        internal static string ActiveScene { get; set; }

        /// <summary>Every live object, inactive ones included, in creation order (a snapshot).</summary>
        internal static IEnumerable<GameObject> GameObjects => objects.Where(g => !g.destroyed).ToArray();

        // ---- host API ----

        /// <summary>Destroys every object at once (no callbacks) and starts afresh: time 0, scenes, input and PlayerPrefs reloaded.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            loads.Clear();
            inEndOfFrame = InFrame = false;
            ActiveScene = null;
            Time.Reset();
            // A new seed each launch, as Unity; RANDOM_SEED makes a launch repeatable.
            string seed = Environment.GetEnvironmentVariable("RANDOM_SEED");
            Random.InitState(string.IsNullOrEmpty(seed) ? Environment.TickCount : int.Parse(seed));
            Application.Refresh();
            Resources.Reset();
            PlayerPrefs.Load();
            SceneManagement.SceneManager.Reset();
            Input.Reset();
            answers.Clear();
            GoogleMobileAds.Api.RewardBasedVideoAd.Reset();
        }

        static readonly List<(int frame, Action answer)> answers = new List<(int, Action)>();

        /// <summary>A service's answer, given at the start of a later frame, as its SDK calls back outside the call.</summary>
        internal static void Later(int frames, Action answer) => answers.Add((Time.frameCount + frames, answer));

        static void GiveAnswers()
        {
            for (int i = 0; i < answers.Count; i++)
            {
                if (answers[i].frame > Time.frameCount) continue;
                Action answer = answers[i].answer;
                answers.RemoveAt(i--);
                answer();
            }
        }

        /// <summary>One frame: time, scene loads, input, Start, Update, coroutines and Invokes, LateUpdate, end of frame, Destroy.</summary>
        public static void Frame()
        {
            InFrame = true;
            try { FrameSteps(); }
            finally { InFrame = inEndOfFrame = false; }
        }

        static void FrameSteps()
        {
            Time.Advance();
            SceneManagement.SceneManager.BeginFrame();
            Input.BeginFrame();
            GiveAnswers();

            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                Behaviour b = behaviours[i];
                if (b.destroyed || b.started || !b.onEnableCalled) continue;
                b.started = true;
                Call(b, "Start");
            }
            // Frame() runs only Update and LateUpdate as per-frame phases and calls no
            // FixedUpdate, which Unity calls on its fixed time step.
            RunPhase("Update");
            ResumeCoroutines(false);
            RunInvokes();
            RunPhase("LateUpdate");
            inEndOfFrame = true;
            ResumeCoroutines(true);
            inEndOfFrame = false;
            ProcessDestroys();

            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Objects created until EndLoad belong to that scene; their Awake/OnEnable wait for EndLoad.</summary>
        internal static void BeginLoad(string sceneName)
        {
            if (ActiveScene == null) ActiveScene = sceneName;
            loads.Add((sceneName, new List<GameObject>()));
        }

        internal static void EndLoad()
        {
            List<GameObject> created = loads[loads.Count - 1].created;
            loads.RemoveAt(loads.Count - 1);
            foreach (GameObject go in created) go.pendingLoad = false;
            foreach (GameObject go in created)
            {
                if (go.destroyed || go.constructing || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed && b.go == go) RefreshBehaviour(b);
            }
        }

        /// <summary>Before a single load: destroys (OnDisable, OnDestroy) every object but the DontDestroyOnLoad ones.</summary>
        internal static void UnloadScenes()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parentT == null && go.sceneName != DontDestroyScene) DestroyNow(go);
            ActiveScene = null;
        }

        // ---- creation and activation ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (loads.Count > 0)
            {
                var load = loads[loads.Count - 1];
                go.sceneName = load.scene;
                go.pendingLoad = true;
                load.created.Add(go);
            }
            else go.sceneName = ActiveScene;
        }

        internal static Component CreateComponent(Type type, GameObject go)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            if (c is Behaviour b) behaviours.Add(b);
            return c;
        }

        static bool Held(GameObject go) => go.destroyed || go.constructing || go.pendingLoad;

        /// <summary>Brings the callbacks of an object and its children in line with its activation.</summary>
        internal static void RefreshTree(GameObject go)
        {
            if (Held(go)) return;
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b && !b.destroyed && b.go == go) RefreshBehaviour(b);
            if (go.destroyed) return;
            foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c is Behaviour b && !Held(c.go)) RefreshBehaviour(b);
        }

        static void RefreshBehaviour(Behaviour b)
        {
            bool active = b.go.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.destroyed) return;
                active = b.go.activeInHierarchy;
            }
            bool want = active && b.enabledField && !b.destroyed;
            if (want && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
            else if (!want && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(b, "OnDisable");
            }
            if (!active && b is MonoBehaviour mb) StopCoroutines(mb);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add((obj, Time.now + Math.Max(0f, t)));

        static void ProcessDestroys()
        {
            for (int round = 0; round < 100; round++)
            {
                var due = destroyQueue.Where(d => d.due <= Time.now + 1e-6).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.due <= Time.now + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Descendants(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.onEnableCalled)
                        {
                            b.onEnableCalled = false;
                            Call(b, "OnDisable");
                        }
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) Kill(c);
                }
                go.transform.parentT?.children.Remove(go.transform);
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.onEnableCalled)
                    {
                        b.onEnableCalled = false;
                        Call(b, "OnDisable");
                    }
                    if (b.awoken && !b.destroyed) Call(b, "OnDestroy");
                }
                Kill(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Descendants(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform c in go.transform.children) Descendants(c.gameObject, into);
        }

        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvokes(mb);
            }
        }

        // ---- magic methods ----

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The parameterless method of that name declared by the most-derived class (any visibility).</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        static void Call(Behaviour b, string name)
        {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return;
            object r = Invoke(b, m);
            if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
        }

        /// <summary>Calls the method; an exception is logged and play goes on, as in Unity.</summary>
        internal static object Invoke(object target, MethodInfo m)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        static void RunPhase(string name)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                Behaviour b = behaviours[i];
                if (!b.destroyed && b.started && b.onEnableCalled) Call(b, name);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner) c.done = true;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = e.Current;
                co.frame = Time.frameCount + 1;
                switch (y)
                {
                    case IEnumerator inner:
                        co.stack.Push(inner);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        co.wait = Coroutine.Wait.Coroutine;
                        (other.waiters ??= new List<Coroutine>()).Add(co);
                        return;
                    case WaitForSeconds w:
                        co.wait = Coroutine.Wait.Seconds;
                        co.until = Time.now + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.wait = Coroutine.Wait.EndOfFrame;
                        co.frame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case YieldInstruction i:
                        co.wait = Coroutine.Wait.Instruction;
                        co.instruction = i;
                        return;
                    default:
                        co.wait = Coroutine.Wait.NextFrame;
                        return;
                }
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            if (co.waiters == null) return;
            foreach (Coroutine w in co.waiters)
                if (!w.done) Step(w);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = coroutines[i];
                if (co.done || Time.frameCount < co.frame) continue;
                bool ready;
                switch (co.wait)
                {
                    case Coroutine.Wait.EndOfFrame: ready = endOfFrame; break;
                    case Coroutine.Wait.NextFrame: ready = !endOfFrame; break;
                    case Coroutine.Wait.Seconds: ready = !endOfFrame && Time.now >= co.until - 1e-6; break;
                    case Coroutine.Wait.Instruction: ready = !endOfFrame && !co.instruction.KeepWaiting; break;
                    default: ready = false; break;
                }
                if (ready) Step(co);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay) => invokes.Add((owner, name, Time.now + delay));

        internal static void CancelInvokes(MonoBehaviour owner) => invokes.RemoveAll(v => v.owner == (object)owner);

        static void RunInvokes()
        {
            var due = invokes.Where(v => v.due <= Time.now + 1e-6).ToList();
            if (due.Count == 0) return;
            invokes.RemoveAll(v => v.due <= Time.now + 1e-6);
            foreach (var v in due)
            {
                if (v.owner.destroyed) continue;
                MethodInfo m = FindMethod(v.owner.GetType(), v.name);
                if (m == null) Debug.LogError($"Trying to Invoke method: {v.owner.GetType().Name}.{v.name} couldn't be called.");
                else Invoke(v.owner, m);
            }
        }
    }
}
