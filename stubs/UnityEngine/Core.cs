// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum Space { World, Self }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t) { loadType = t; }
    }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SerializeField : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName; }

    public static class Debug
    {
        /// <summary>
        /// These write to standard output with a prefix and no stack trace, where Unity sends them
        /// to its console and log.
        /// </summary>
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Out.WriteLine("Exception: " + e);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        internal static float levelLoadTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
    }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : objectName;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else objectName = value; }
        }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object o, float t = 0f) { if (o) Engine.Destroy(o, t); }
        public static void DestroyImmediate(Object o) { if (o) Engine.DestroyNow(o); }

        /// Copies a GameObject with its children and components; references inside point into the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original as GameObject, parent) as T;

        /// <summary>
        /// The sort mode is ignored, and only components are gathered, so asking for GameObject
        /// gives an empty array. Unity can sort by instance ID and can return GameObjects.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is T ct && !c.destroyed) list.Add(ct);
            }
            return list.ToArray();
        }
        public static T FindFirstObjectByType<T>() where T : Object
        {
            foreach (var go in Engine.Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is T ct && !c.destroyed) return ct;
            }
            return null;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here; Unity also calls Awake and OnEnable on a new
        /// ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// Called once when attached (before Awake), and once when destroyed.
        internal virtual void EngineAttach() { }
        internal virtual void EngineDetach() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (this is MonoBehaviour mb && gameObject && gameObject.activeInHierarchy && mb.awoken)
                    if (value) Engine.Enable(mb); else Engine.Call(mb, "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledSelf && gameObject && gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, startQueued;
        internal Action update, lateUpdate;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, activeHierarchy = true;
        public int layer;
        /// <summary>
        /// A plain field here, so any string is kept, while Unity throws when a tag that is not
        /// defined in the project is set.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.Register(this);
        }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeHierarchy && !destroyed;
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.RefreshActive(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                var rt = (Transform)Activator.CreateInstance(type, true);
                transform.ReplaceWith(rt);
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            c.EngineAttach();
            if (c is MonoBehaviour mb) Engine.Added(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parentT)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (var ch in go.transform.children) Collect(ch.gameObject, list, includeInactive);
        }

        /// <summary>
        /// This matches by name only, while Unity also reads a name containing '/' as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.Objects()) if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        static Material defaultMaterial;
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = PrimitiveMeshes.Get(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            defaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            // A sphere, capsule or cylinder all get a CapsuleCollider here, while in Unity a
            // sphere gets a SphereCollider.
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Quad || type == PrimitiveType.Plane) go.AddComponent<MeshCollider>();
            else go.AddComponent<CapsuleCollider>();
            return go;
        }

        /// Unity's message: `method(arg)` on each of this object's scripts that has it.
        internal void Message(string method, object arg)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Call(mb, method, arg);
        }
    }

    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal List<Collider> colliders;
        bool dirty = true, invDirty = true;
        Matrix4x4 l2w, w2l;
        Quaternion wr;

        void Invalidate()
        {
            if (dirty) return;
            dirty = invDirty = true;
            if (colliders != null) foreach (var c in colliders) c.TransformChanged();
            foreach (var ch in children) ch.Invalidate();
        }
        void Refresh()
        {
            if (!dirty) return;
            var local = Matrix4x4.TRS(lp, lr, ls);
            if (parentT == null) { l2w = local; wr = lr; }
            else
            {
                parentT.Refresh();
                l2w = Mul(parentT.l2w, local);
                wr = parentT.wr * lr;
            }
            dirty = false;
        }
        static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
        {
            m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20, m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21,
            m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22, m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03,
            m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20, m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21,
            m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22, m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13,
            m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20, m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21,
            m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22, m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23,
            m33 = 1
        };

        public Matrix4x4 localToWorldMatrix { get { Refresh(); return l2w; } }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Refresh();
                if (invDirty) { w2l = l2w.inverse; invDirty = false; }
                return w2l;
            }
        }

        public Vector3 localPosition { get => lp; set { lp = value; Invalidate(); } }
        public Quaternion localRotation { get => lr; set { lr = value.normalized; Invalidate(); } }
        public Vector3 localScale { get => ls; set { ls = value; Invalidate(); } }
        public Vector3 position
        {
            get { Refresh(); return new Vector3(l2w.m03, l2w.m13, l2w.m23); }
            set => localPosition = parentT == null ? value : parentT.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get { Refresh(); return wr; }
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get
            {
                var m = localToWorldMatrix; var q = Quaternion.Inverse(rotation);
                return new Vector3((q * new Vector3(m.m00, m.m10, m.m20)).x, (q * new Vector3(m.m01, m.m11, m.m21)).y, (q * new Vector3(m.m02, m.m12, m.m22)).z);
            }
        }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        public void Rotate(float x, float y, float z, Space space = Space.Self)
        {
            var q = Quaternion.Euler(x, y, z);
            if (space == Space.Self) localRotation = lr * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentT) if (t == p) return true;
            return false;
        }
        /// <summary>
        /// This does nothing for a root object, while Unity also reorders root objects within their
        /// scene.
        /// </summary>
        public void SetAsFirstSibling() { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(0, this); }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentT) return;
            Vector3 wp = default, wsc = default; Quaternion wrot = default;
            if (worldPositionStays) { wp = position; wrot = rotation; wsc = lossyScale; }
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            dirty = false;
            Invalidate();
            if (worldPositionStays)
            {
                var ps = p == null ? Vector3.one : p.lossyScale;
                lr = p == null ? wrot : Quaternion.Inverse(p.rotation) * wrot;
                lp = p == null ? wp : p.worldToLocalMatrix.MultiplyPoint3x4(wp);
                ls = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
                dirty = false;
                Invalidate();
            }
            Engine.RefreshActive(gameObject);
        }

        /// Puts another transform (a RectTransform) in this one's place.
        internal void ReplaceWith(Transform t)
        {
            t.lp = lp; t.lr = lr; t.ls = ls;
            t.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = t;
            t.children.AddRange(children);
            foreach (var ch in children) ch.parentT = t;
            var go = gameObject;
            go.components[go.components.IndexOf(this)] = t;
            t.gameObject = go;
            go.transform = t;
            destroyed = true;
        }
    }
}
