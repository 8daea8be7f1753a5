// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// The host's part: what Unity's player does around the game's scripts. Used by examples/Play and the tests only.
    public static class EngineHost
    {
        /// Starts a play: the RuntimeInitializeOnLoadMethods run, in the order of their load type.
        public static void Start()
        {
            End();
            // the game's assemblies lie beside the host's, as a player's do
            foreach (var dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.a != null)
                .OrderBy(p => Array.IndexOf(LoadOrder, p.a.loadType))
                .ToList();
            foreach (var (m, _) in methods) m.Invoke(null, null);
        }
        static readonly RuntimeInitializeLoadType[] LoadOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad
        };

        /// Advances the game one frame of the given length.
        public static void Frame(float deltaTime) => Engine.Frame(deltaTime);

        /// Ends a play: every object goes, time and input start again.
        public static void End()
        {
            Engine.Unload();
            Engine.Reset();
            SceneManager.ClearHandlers();
            InputSystem.InputSystem.Reset();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            RenderSettings.fog = false;
        }
    }

    /// The object registry, the script lifecycle and the frame loop.
    static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
        static int destroyedCount;
        internal static string pendingScene;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> Objects()
        {
            for (int i = 0; i < objects.Count; i++) if (!objects[i].destroyed) yield return objects[i];
        }

        internal static void Reset()
        {
            objects.Clear(); scripts.Clear(); pendingStart.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear();
            destroyedCount = 0;
            pendingScene = null;
            SceneManager.active = new Scene { name = "" };
            Time.time = Time.deltaTime = Time.levelLoadTime = 0;
            Time.frameCount = 0;
            Random.Reset(1);
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Find(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methodCache[(type, name)] = m;
        }

        internal static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Find(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        static Action Bind(MonoBehaviour mb, string name)
        {
            var m = Find(mb.GetType(), name);
            return m != null && m.GetParameters().Length == 0 && m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), mb) : null;
        }

        // ---- lifecycle ----

        internal static void Added(MonoBehaviour mb)
        {
            Track(mb);
            if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        /// Into the frame loop, with its Update and LateUpdate bound once.
        static void Track(MonoBehaviour mb)
        {
            mb.update = Bind(mb, "Update");
            mb.lateUpdate = Bind(mb, "LateUpdate");
            scripts.Add(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            }
            if (mb.enabledSelf) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            Call(mb, "OnEnable");
            if (!mb.started && !mb.startQueued) { mb.startQueued = true; pendingStart.Add(mb); }
        }

        /// Recomputes activeInHierarchy under a changed object: Awake/OnEnable or OnDisable as Unity sends them.
        internal static void RefreshActive(GameObject go)
        {
            var p = go.transform.parentT;
            bool now = go.activeSelfFlag && (p == null || p.gameObject.activeHierarchy);
            if (now == go.activeHierarchy) return;
            go.activeHierarchy = now;
            foreach (var c in go.components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.destroyed) continue;
                if (now) Wake(mb);
                else if (mb.awoken && mb.enabledSelf)
                {
                    Call(mb, "OnDisable");
                    StopCoroutines(mb);
                }
            }
            foreach (var ch in go.transform.children.ToArray()) RefreshActive(ch.gameObject);
        }

        // ---- destruction ----

        internal static void Destroy(Object o, float t)
        {
            if (o is GameObject || o is Component) doomed.Add((o, Time.time + t));
            else o.destroyed = true;
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                foreach (var c in go.components.ToArray()) if (c is not Transform) DestroyNow(c);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.EngineDetach();
                go.transform.destroyed = true;
                go.destroyed = true;
                destroyedCount++;
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.awoken && mb.enabledSelf && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                    if (mb.awoken) Call(mb, "OnDestroy");
                    StopCoroutines(mb);
                }
                c.EngineDetach();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        // ---- instantiation ----

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(original, map);
            MarkInactive(copy);
            copy.name = original.name + "(Clone)";
            foreach (var (from, to) in map)
                if (to is Component c && c is not Transform) CopyFields(from, c, map);
            copy.transform.parentT = parent;
            parent?.children.Add(copy.transform);
            foreach (var to in map.Values)
                if (to is MonoBehaviour mb) Track(mb);
                else if (to is Component c && c is not Transform) c.EngineAttach();
            RefreshActive(copy);
            return copy;
        }

        static void MarkInactive(GameObject go)
        {
            go.activeHierarchy = false;
            foreach (var ch in go.transform.children) MarkInactive(ch.gameObject);
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeSelfFlag = src.activeSelfFlag;
            var st = src.transform;
            if (st.GetType() != typeof(Transform))
            {
                var rt = (Transform)Activator.CreateInstance(st.GetType(), true);
                go.transform.ReplaceWith(rt);
                CopyFields(st, rt, map);
            }
            go.transform.lp = st.lp; go.transform.lr = st.lr; go.transform.ls = st.ls;
            map[src] = go; map[st] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(cc);
                map[c] = cc;
            }
            foreach (var ch in st.children)
            {
                var cg = CloneTree(ch.gameObject, map);
                cg.transform.parentT = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        /// Copies a component's serialized state: every field for the engine's own types, public and
        /// [SerializeField] ones for the game's; references into the copied tree point into the copy.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly && !engine) continue;
                    if (t == typeof(MonoBehaviour)) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                return n;
            }
            // Lists, dictionaries and arrays of non-Object elements are returned as they are, so
            // the clone shares them with the original. A List of Objects is not remapped into the
            // copy either. Unity's Instantiate gives the clone its own copies of serialized lists
            // and arrays, with references into the copied tree remapped.
            return v;
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // This stub steps the routine even when the owner's GameObject is inactive. Unity logs
            // an error in that case and does not start the coroutine.
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var co in coroutines) if (co.owner == (object)mb) co.done = true;
        }

        /// Runs a coroutine until it waits; nested enumerators run to their end first.
        static void Step(Coroutine co)
        {
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    case WaitForSeconds w: co.resumeTime = Time.time + w.seconds; co.resumeFrame = Time.frameCount + 1; return;
                    case Coroutine other: co.waitFor = other; return;
                    // Any other yielded value resumes on the next frame here, including
                    // WaitForEndOfFrame and WaitForFixedUpdate. Unity resumes those at the end of
                    // the current frame and after the next fixed step.
                    default: co.resumeFrame = Time.frameCount + 1; co.resumeTime = 0; return;
                }
            }
            co.done = true;
        }

        internal static void Invoke(MonoBehaviour mb, string method, float delay) => invokes.Add((mb, method, Time.time + delay));

        // ---- the frame ----

        internal static void Frame(float dt)
        {
            // Each frame here runs only scene swaps, input, Start, Update, coroutines, Invoke,
            // LateUpdate and pending destruction. Unity's player loop also calls FixedUpdate on
            // its physics steps and renders, and no FixedUpdate, physics or drawing happens in
            // this stub.
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            if (pendingScene != null) SceneManager.Swap();
            InputSystem.InputSystem.BeginFrame();

            for (int guard = 0; pendingStart.Count > 0 && guard < 10; guard++)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
                }
            }

            int n = scripts.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = scripts[i];
                if (mb.update != null && mb.started && !mb.destroyed && mb.isActiveAndEnabled) Run(mb.update);
            }

            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (co.waitFor != null) { if (!co.waitFor.done) continue; co.waitFor = null; Step(co); continue; }
                if (Time.frameCount >= co.resumeFrame && Time.time >= co.resumeTime) Step(co);
            }
            coroutines.RemoveAll(c => c.done);

            foreach (var inv in invokes.Where(x => Time.time >= x.at).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner) Call(inv.owner, inv.method);
            }

            n = scripts.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = scripts[i];
                if (mb.lateUpdate != null && mb.started && !mb.destroyed && mb.isActiveAndEnabled) Run(mb.lateUpdate);
            }

            foreach (var d in doomed.Where(x => Time.time >= x.at).ToList())
            {
                doomed.Remove(d);
                DestroyNow(d.obj);
            }
            if (destroyedCount > 0)
            {
                objects.RemoveAll(o => o.destroyed);
                scripts.RemoveAll(s => s.destroyed);
                destroyedCount = 0;
            }
            InputSystem.InputSystem.EndFrame();
        }

        static void Run(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        /// Every object of the scene goes, as a scene change destroys them.
        internal static void Unload()
        {
            foreach (var go in Objects().ToList()) if (go && go.transform.parentT == null) DestroyNow(go);
            doomed.Clear();
            objects.RemoveAll(o => o.destroyed);
            scripts.RemoveAll(s => s.destroyed);
            coroutines.RemoveAll(c => c.done || !c.owner);
            invokes.RemoveAll(i => !i.owner);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene active = new Scene { name = "" };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        internal static void ClearHandlers() => sceneLoaded = null;
        /// Swaps scenes at the next frame, as Unity's does.
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;

        internal static void Swap()
        {
            var name = Engine.pendingScene;
            Engine.pendingScene = null;
            // The swap destroys the old objects and records the new name, and the new scene starts
            // empty. Unity builds the loaded scene's objects before sceneLoaded fires, and it also
            // offers additive loading; this stub always reports LoadSceneMode.Single.
            Engine.Unload();
            active = new Scene { name = name };
            Time.levelLoadTime = Time.time;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
