// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// Vertex data; the getters hand out copies, as Unity's do.
    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get => (Vector3[])v.Clone(); set => v = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])n.Clone(); set => n = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
        /// Setting the triangles recalculates the bounds, as in Unity.
        public int[] triangles { get => (int[])tris.Clone(); set { tris = (int[])value.Clone(); RecalculateBounds(); } }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here, unlike Unity, where it is false for a mesh whose CPU-side data was not
        /// kept.
        /// </summary>
        public bool isReadable => true;

        public void SetVertices(List<Vector3> inVertices) => v = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => n = inNormals.ToArray();
        /// <summary>
        /// Only channel 0 is kept here, and UVs given for any other channel are dropped; Unity
        /// stores them in the channel asked for.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv0 = uvs.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored here, so the list replaces all triangles; Unity sets
        /// only the given submesh's triangles.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            tris = triangles.ToArray();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default; return; }
            Vector3 min = v[0], max = v[0];
            foreach (var p in v) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }

        /// Per-vertex normals: the area-weighted average of the faces that use the vertex.
        public void RecalculateNormals()
        {
            var sum = new Vector3[v.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                var f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                sum[a] += f; sum[b] += f; sum[c] += f;
            }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            n = sum;
        }

        /// <summary>
        /// Empty here, so tangents are never computed; Unity derives them from the normals and the
        /// first UV channel.
        /// </summary>
        public void RecalculateTangents() { }
    }

    /// The primitives' meshes, built once: cube 1 m, sphere 1 m across, cylinder 1 m across with
    /// its ends at y = +-1, quad 1 x 1 in XY facing -Z.
    internal static class PrimitiveMeshes
    {
        static readonly Dictionary<PrimitiveType, Mesh> cache = new Dictionary<PrimitiveType, Mesh>();

        internal static Mesh Get(PrimitiveType t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            var b = new Builder();
            switch (t)
            {
                case PrimitiveType.Cube:
                    foreach (var f in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        var u = Mathf.Abs(f.y) > 0.5f ? Vector3.right : Vector3.Cross(Vector3.up, f);
                        b.Quad(f * 0.5f, u * 0.5f, Vector3.Cross(f, u) * 0.5f, f);
                    }
                    break;
                case PrimitiveType.Quad: b.Quad(Vector3.zero, new Vector3(0.5f, 0, 0), new Vector3(0, 0.5f, 0), Vector3.back); break;
                case PrimitiveType.Sphere: b.Sphere(); break;
                case PrimitiveType.Cylinder:
                    const int seg = 20;
                    for (int i = 0; i < seg; i++)
                    {
                        Vector3 d0 = Dir(i, seg), d1 = Dir(i + 1, seg);
                        int k = b.v.Count;
                        b.Add(d0 * 0.5f + Vector3.down, d0, new Vector2((float)i / seg, 0));
                        b.Add(d1 * 0.5f + Vector3.down, d1, new Vector2((float)(i + 1) / seg, 0));
                        b.Add(d1 * 0.5f + Vector3.up, d1, new Vector2((float)(i + 1) / seg, 1));
                        b.Add(d0 * 0.5f + Vector3.up, d0, new Vector2((float)i / seg, 1));
                        b.Tri(k, k + 1, k + 2, d0 + d1); b.Tri(k, k + 2, k + 3, d0 + d1);
                        foreach (var y in new[] { Vector3.up, Vector3.down })
                        {
                            int c = b.v.Count;
                            b.Add(y, y, new Vector2(0.5f, 0.5f));
                            b.Add(y + d0 * 0.5f, y, new Vector2(0.5f + d0.x * 0.5f, 0.5f + d0.z * 0.5f));
                            b.Add(y + d1 * 0.5f, y, new Vector2(0.5f + d1.x * 0.5f, 0.5f + d1.z * 0.5f));
                            b.Tri(c, c + 1, c + 2, y);
                        }
                    }
                    break;
            }
            m = new Mesh { name = t.ToString() };
            m.SetVertices(b.v); m.SetNormals(b.n); m.SetUVs(0, b.uv); m.SetTriangles(b.t, 0);
            return cache[t] = m;
        }

        static Vector3 Dir(int i, int seg)
        {
            float a = i * 2f * Mathf.PI / seg;
            return new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
        }

        sealed class Builder
        {
            internal readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            internal readonly List<Vector2> uv = new List<Vector2>();
            internal readonly List<int> t = new List<int>();

            internal void Add(Vector3 p, Vector3 normal, Vector2 tex) { v.Add(p); n.Add(normal); uv.Add(tex); }

            /// A triangle wound so that its front (Unity: clockwise seen from the front) faces `outward`.
            internal void Tri(int a, int b, int c, Vector3 outward)
            {
                if (Vector3.Dot(Vector3.Cross(v[b] - v[a], v[c] - v[a]), outward) < 0) (b, c) = (c, b);
                t.Add(a); t.Add(b); t.Add(c);
            }

            internal void Quad(Vector3 c, Vector3 u, Vector3 w, Vector3 normal)
            {
                int k = v.Count;
                Add(c - u - w, normal, new Vector2(0, 0)); Add(c + u - w, normal, new Vector2(1, 0));
                Add(c + u + w, normal, new Vector2(1, 1)); Add(c - u + w, normal, new Vector2(0, 1));
                Tri(k, k + 1, k + 2, normal); Tri(k, k + 2, k + 3, normal);
            }

            /// A UV sphere of radius 0.5, 16 x 12.
            internal void Sphere()
            {
                const int lon = 16, lat = 12;
                for (int r = 0; r <= lat; r++)
                    for (int i = 0; i <= lon; i++)
                    {
                        float phi = Mathf.PI * r / lat, th = 2f * Mathf.PI * i / lon, s = Mathf.Sin(phi);
                        var d = new Vector3(s * Mathf.Cos(th), Mathf.Cos(phi), s * Mathf.Sin(th));
                        Add(d * 0.5f, d, new Vector2((float)i / lon, 1f - (float)r / lat));
                    }
                for (int r = 0; r < lat; r++)
                    for (int i = 0; i < lon; i++)
                    {
                        int a = r * (lon + 1) + i, b = a + lon + 1;
                        var o = n[a] + n[a + 1] + n[b] + n[b + 1];
                        if (r > 0) Tri(a, b, a + 1, o);
                        if (r < lat - 1) Tri(a + 1, b, b + 1, o);
                    }
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        internal MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { shared = new[] { value }; instanced = false; }
        }
        /// This renderer's own copies of its materials, made on first use, as in Unity.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = Array.ConvertAll(shared, m => m ? new Material(m) { name = m.name + " (Instance)" } : m);
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
        }
        public Material material
        {
            get { var all = materials; return all.Length > 0 ? all[0] : null; }
            set => sharedMaterial = value;
        }

        /// Keeps a copy of the block's values.
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy();
        /// Hands the kept values back (the tests read them).
        public void GetPropertyBlock(MaterialPropertyBlock dest) { if (block != null) foreach (var kv in block.colors) dest.colors[kv.Key] = kv.Value; }

        /// The world box of the mesh's bounds through the transform.
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var mesh = mf ? mf.sharedMesh : null;
                if (!mesh) return new Bounds(transform.position, Vector3.zero);
                return WorldBox(mesh.bounds, transform.localToWorldMatrix);
            }
        }

        internal static Bounds WorldBox(Bounds b, Matrix4x4 m)
        {
            Vector3 e = b.extents;
            var we = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(b.center), we * 2f);
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;

        internal override void EngineAttach() => points = (Vector3[])points.Clone();

        /// The box of the positions (through the transform unless in world space), grown by half the width.
        public override Bounds bounds
        {
            get
            {
                if (points.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                Vector3 P(Vector3 p) => useWorldSpace ? p : m.MultiplyPoint3x4(p);
                var b = new Bounds(P(points[0]), Vector3.zero);
                foreach (var p in points) b.Encapsulate(P(p));
                b.Expand(widthMultiplier);
                return b;
            }
        }
    }

    /// Named colours, floats and textures, as set on it.
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        /// The main colour: "_BaseColor" (and "_Color").
        public Color color
        {
            get => colors.TryGetValue("_BaseColor", out var c) || colors.TryGetValue("_Color", out c) ? c : Color.white;
            set { colors["_BaseColor"] = value; colors["_Color"] = value; }
        }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) =>
            colors.TryGetValue(name, out var c) ? c : name == "_BaseColor" || name == "_Color" ? Color.white : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        /// <summary>
        /// Looks only at values set on this material, unlike Unity, which asks whether the shader
        /// declares the property, so a property the shader has but nobody set gives false here.
        /// </summary>
        public bool HasProperty(string name) => colors.ContainsKey(name) || floats.ContainsKey(name) || textures.ContainsKey(name);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        Shader() { }
        /// <summary>
        /// Any name yields a shader, one kept per name, unlike Unity, which returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>
    /// Holds colours only; Unity's block also takes floats, vectors, matrices and textures.
    /// </summary>
    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock { colors = new Dictionary<string, Color>(colors) };
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }
    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Only the size is kept; no pixel data exists, unlike Unity's Texture2D.
        /// </summary>
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public sealed class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;

        /// Width over height of the target texture, else of the screen.
        public float aspect => targetTexture != null
            ? (float)targetTexture.width / targetTexture.height
            : (float)Screen.width / Screen.height;

        /// The first enabled camera, active in the hierarchy, tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        /// Viewport coordinates (0..1 across the view) and the depth in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic)
                return new Vector3(p.x / (2f * orthographicSize * aspect) + 0.5f, p.y / (2f * orthographicSize) + 0.5f, p.z);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z;
            return new Vector3(p.x / (2f * t * aspect) + 0.5f, p.y / (2f * t) + 0.5f, p.z);
        }

        /// Draws nothing; raises the pipeline's begin and end events for this camera.
        public void Render()
        {
            RenderPipelineManager.Raise(true, this);
            RenderPipelineManager.Raise(false, this);
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public static class StaticBatchingUtility
    {
        /// Nothing to merge: there is no renderer.
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here; Unity schedules an update of the environment lighting.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4 }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    /// Holds its settings; the module structs read and write them through.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool playOnAwake = true, playing;
        ParticleSystemSimulationSpace space;
        int maxParticles = 1000;
        MinMaxCurve startSpeed = 5f, gravityModifier = 0f, startLifetime = 5f, startSize = 1f, rateOverTime = 10f;
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        float angle = 25f, radius = 1f;

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        internal override void EngineAttach() => playing = playOnAwake && gameObject.activeInHierarchy;

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.playing = true;
        }
        /// <summary>
        /// stopBehavior is ignored here; no particles exist, so there is nothing for
        /// StopEmittingAndClear to clear as Unity would.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Systems(withChildren)) ps.playing = false;
        }
        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMin = constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.space; set => s.space = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float radius { get => s.radius; set => s.radius = value; }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        internal static void Raise(bool begin, Camera camera) =>
            (begin ? beginCameraRendering : endCameraRendering)?.Invoke(default, camera);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderShadows { get; set; } = true;
        public bool renderPostProcessing { get; set; }
        public AntialiasingMode antialiasing { get; set; }
    }
}
