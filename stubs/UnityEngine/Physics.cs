// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// Whether a query sees trigger colliders; UseGlobal sees them (Unity's default setting).
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// Where a CharacterController touched something during a Move.
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    /// What a ray or shape cast hit.
    public struct RaycastHit
    {
        internal Vector3 p, n;
        internal float d;
        internal Collider c;
        public Vector3 point => p;
        public Vector3 normal => n;
        public float distance => d;
        public Collider collider => c;
        public Transform transform => c ? c.transform : null;
    }

    /// A contact made by CharacterController.Move, sent to the controller's scripts as OnControllerColliderHit.
    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
        public GameObject gameObject => collider ? collider.gameObject : null;
        public Transform transform => collider ? collider.transform : null;
    }

    /// A collider: a box or a capsule in the world, registered in the physics world while attached.
    public class Collider : Component
    {
        bool on = true, trigger;
        public bool enabled { get => on; set { if (on == value) return; on = value; if (!value) Disabled(); } }
        public bool isTrigger { get => trigger; set => trigger = value; }
        /// The world box around the collider's shape.
        public Bounds bounds
        {
            get
            {
                var s = PhysicsWorld.Current(this);
                return s.kind == 0 ? new Bounds(transform.position, Vector3.zero) : new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        // physics world state, never copied by Instantiate
        [NonSerialized] internal ColliderShape shape;
        [NonSerialized] internal bool registered, dirty, big, gridded;
        [NonSerialized] internal int mark, index = -1, x0, y0, z0, x1, y1, z1;

        internal virtual void Build(ref ColliderShape s) => s.kind = 0;
        internal virtual void Disabled() { }
        internal void ShapeChanged() => PhysicsWorld.MarkDirty(this);
        /// Called by the core when the transform's world matrix may have changed.
        internal void TransformChanged() => PhysicsWorld.MarkDirty(this);

        internal override void EngineAttach()
        {
            var t = transform;
            t.colliders ??= new List<Collider>();
            if (!t.colliders.Contains(this)) t.colliders.Add(this);
            PhysicsWorld.Add(this);
        }
        internal override void EngineDetach()
        {
            transform?.colliders?.Remove(this);
            PhysicsWorld.Remove(this);
        }

        /// The bounds of this object's mesh, which a box or capsule added to it fits itself to (as Unity's do).
        internal bool MeshBounds(out Bounds b)
        {
            var mf = GetComponent<MeshFilter>();
            if (mf && mf.sharedMesh) { b = mf.sharedMesh.bounds; return true; }
            b = default;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 c, s = Vector3.one;
        bool shaped;
        public Vector3 center { get => c; set { c = value; shaped = true; ShapeChanged(); } }
        public Vector3 size { get => s; set { s = value; shaped = true; ShapeChanged(); } }

        internal override void EngineAttach()
        {
            if (!shaped && MeshBounds(out var b)) { c = b.center; s = b.size; }
            shaped = true;
            base.EngineAttach();
        }
        internal override void Build(ref ColliderShape sh) => PhysicsWorld.Box(transform, c, s, ref sh);
    }

    /// A capsule along the object's local y.
    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// This stub has no direction property. Unity's CapsuleCollider can lay the capsule along
        /// local x, y or z, but here it always lies along local y.
        /// </summary>
        Vector3 c;
        float r = 0.5f, h = 2f;
        bool shaped;
        public Vector3 center { get => c; set { c = value; shaped = true; ShapeChanged(); } }
        public float radius { get => r; set { r = value; shaped = true; ShapeChanged(); } }
        public float height { get => h; set { h = value; shaped = true; ShapeChanged(); } }

        internal override void EngineAttach()
        {
            if (!shaped && MeshBounds(out var b)) { c = b.center; r = MathF.Max(b.extents.x, b.extents.z); h = b.size.y; }
            shaped = true;
            base.EngineAttach();
        }
        internal override void Build(ref ColliderShape sh)
        {
            var t = transform;
            var ls = t.lossyScale;
            PhysicsWorld.Capsule(t.TransformPoint(c), t.rotation * Vector3.up, r * MathF.Max(MathF.Abs(ls.x), MathF.Abs(ls.z)), h * MathF.Abs(ls.y), ref sh);
        }
    }

    /// Collides as the box of its mesh's bounds, in the object's frame.
    public class MeshCollider : Collider
    {
        Mesh mesh;
        public Mesh sharedMesh { get => mesh; set { mesh = value; ShapeChanged(); } }
        /// <summary>
        /// In this stub convex is stored and never read, and the collider is the box of the mesh
        /// bounds either way. Unity's MeshCollider collides with the mesh triangles, or with their
        /// convex hull when convex is set.
        /// </summary>
        public bool convex { get; set; }

        internal override void EngineAttach()
        {
            if (!mesh) { var mf = GetComponent<MeshFilter>(); if (mf) mesh = mf.sharedMesh; }
            base.EngineAttach();
        }
        internal override void Build(ref ColliderShape sh)
        {
            if (!mesh) { sh.kind = 0; return; }
            var b = mesh.bounds;
            PhysicsWorld.Box(transform, b.center, b.size, ref sh);
        }
    }

    /// An upright capsule moved by Move: stops at colliders, slides along them, steps up ledges and walks slopes.
    public class CharacterController : Collider
    {
        Vector3 c;
        float r = 0.5f, h = 2f;
        public Vector3 center { get => c; set { c = value; ShapeChanged(); } }
        public float radius { get => r; set { r = value; ShapeChanged(); } }
        public float height { get => h; set { h = value; ShapeChanged(); } }
        public float stepOffset { get; set; } = 0.3f;
        public float slopeLimit { get; set; } = 45f;
        public float skinWidth { get; set; } = 0.08f;
        /// Whether the last Move ended on something below.
        public bool isGrounded { get; internal set; }

        /// <summary>
        /// The only trigger message sent is OnTriggerEnter, from inside Move, for triggers the
        /// capsule overlaps after moving and did not overlap after the previous Move. Unity also
        /// sends OnTriggerStay and OnTriggerExit, which this stub never sends.
        /// </summary>
        [NonSerialized] internal HashSet<Collider> inside;   // triggers overlapped after the last Move

        public CollisionFlags Move(Vector3 motion) => ControllerMotion.Move(this, motion);

        internal override void Build(ref ColliderShape sh)
        {
            var t = transform;
            var ls = t.lossyScale;
            PhysicsWorld.Capsule(t.TransformPoint(c), Vector3.up, r * MathF.Max(MathF.Abs(ls.x), MathF.Abs(ls.z)), h * MathF.Abs(ls.y), ref sh);
        }
        internal override void Disabled() => inside?.Clear();
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        internal const int AllLayers = -1;

        /// Brings the colliders of moved transforms up to date (queries do this themselves).
        public static void SyncTransforms() => PhysicsWorld.Flush();

        /// <summary>
        /// The cast here stops at 100000 units, whatever maxDistance asks for, so with the default
        /// infinite distance a collider farther along the ray is not hit. Unity's Raycast takes
        /// infinity as no limit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                   int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Cast(origin, origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
                                    QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
                                    QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var d = end - start;
            return PhysicsWorld.Cast(start, start, 0f, d, d.magnitude, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                      int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Cast(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
                                       int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Cast(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                       int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.Cast(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        /// True if the capsule (sphere centres start and end) overlaps any collider.
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers,
                                        QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => PhysicsWorld.CheckCapsule(start, end, radius, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore);

        /// Every collider overlapping the world-aligned box (all layers, triggers included).
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => PhysicsWorld.OverlapBox(center, halfExtents);
    }

    /// A collider's world shape: an oriented box or a capsule (core segment p0-p1, radius r), and its world AABB.
    internal struct ColliderShape
    {
        internal int kind;                  // 0 none, 1 box, 2 capsule
        internal Vector3 c, ax, ay, az, h;  // box: centre, unit axes, half extents
        internal Vector3 p0, p1;            // capsule core
        internal float r;
        internal Vector3 min, max;
    }

    /// The physics world: colliders in a uniform hash grid of world AABBs (large ones in a list of their own),
    /// refreshed lazily for moved colliders; the queries and the geometry they rest on.
    internal static class PhysicsWorld
    {
        const float Cell = 8f, InvCell = 1f / Cell;
        const int MaxCells = 64, MaxScan = 4096;
        internal const float SweepEps = 1e-4f;

        static readonly Dictionary<long, List<Collider>> grid = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> bigs = new List<Collider>(), all = new List<Collider>(), dirty = new List<Collider>();
        static readonly List<Collider> scratch = new List<Collider>();
        static int mark;

        // ---- registration ----

        internal static void Add(Collider c)
        {
            if (c.registered) return;
            c.registered = true; c.dirty = false; c.big = false; c.gridded = false; c.mark = 0;
            c.index = all.Count;
            all.Add(c);
            MarkDirty(c);
        }

        internal static void Remove(Collider c)
        {
            if (!c.registered) return;
            Unlink(c);
            int i = c.index, last = all.Count - 1;
            if (i >= 0 && i <= last && all[i] == (object)c)
            {
                all[i] = all[last];
                all[i].index = i;
                all.RemoveAt(last);
            }
            c.index = -1;
            c.registered = false;
        }

        internal static void MarkDirty(Collider c)
        {
            if (!c.registered || c.dirty) return;
            c.dirty = true;
            dirty.Add(c);
        }

        internal static void Flush()
        {
            if (dirty.Count == 0) return;
            for (int i = 0; i < dirty.Count; i++)
            {
                var c = dirty[i];
                if (!c.dirty) continue;
                if (c.registered) Refresh(c); else c.dirty = false;
            }
            dirty.Clear();
        }

        internal static ColliderShape Current(Collider c)
        {
            if (c.registered) { if (c.dirty) Refresh(c); return c.shape; }
            var s = default(ColliderShape);
            c.Build(ref s);
            return s;
        }

        static void Refresh(Collider c)
        {
            c.dirty = false;
            c.Build(ref c.shape);
            ref var s = ref c.shape;
            if (s.kind == 0 || !Finite(s.min) || !Finite(s.max)) { s.kind = 0; Unlink(c); return; }
            int x0 = CellOf(s.min.x), y0 = CellOf(s.min.y), z0 = CellOf(s.min.z);
            int x1 = CellOf(s.max.x), y1 = CellOf(s.max.y), z1 = CellOf(s.max.z);
            long n = (long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1);
            if (n > MaxCells)
            {
                if (c.big) return;
                Unlink(c);
                c.big = true;
                bigs.Add(c);
                return;
            }
            if (c.gridded && x0 == c.x0 && y0 == c.y0 && z0 == c.z0 && x1 == c.x1 && y1 == c.y1 && z1 == c.z1) return;
            Unlink(c);
            c.x0 = x0; c.y0 = y0; c.z0 = z0; c.x1 = x1; c.y1 = y1; c.z1 = z1;
            c.gridded = true;
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    for (int z = z0; z <= z1; z++)
                    {
                        long k = Key(x, y, z);
                        if (!grid.TryGetValue(k, out var list)) grid[k] = list = new List<Collider>();
                        list.Add(c);
                    }
        }

        static void Unlink(Collider c)
        {
            if (c.big) { bigs.Remove(c); c.big = false; }
            if (!c.gridded) return;
            for (int x = c.x0; x <= c.x1; x++)
                for (int y = c.y0; y <= c.y1; y++)
                    for (int z = c.z0; z <= c.z1; z++)
                        if (grid.TryGetValue(Key(x, y, z), out var list)) list.Remove(c);
            c.gridded = false;
        }

        static int CellOf(float v)
        {
            float f = MathF.Floor(v * InvCell);
            return f < -1000000f ? -1000000 : f > 1000000f ? 1000000 : (int)f;
        }
        static long Key(int x, int y, int z) => ((long)(x + 1048576) << 42) | ((long)(y + 1048576) << 21) | (long)(z + 1048576);
        static bool Finite(Vector3 v) => float.IsFinite(v.x) && float.IsFinite(v.y) && float.IsFinite(v.z);

        // ---- shapes ----

        internal static void Box(Transform t, Vector3 center, Vector3 size, ref ColliderShape s)
        {
            var q = t.rotation;
            var ls = t.lossyScale;
            s.kind = 1;
            s.c = t.TransformPoint(center);
            s.ax = Unit(q * Vector3.right, Vector3.right);
            s.ay = Unit(q * Vector3.up, Vector3.up);
            s.az = Unit(q * Vector3.forward, Vector3.forward);
            s.h = new Vector3(MathF.Abs(size.x * ls.x), MathF.Abs(size.y * ls.y), MathF.Abs(size.z * ls.z)) * 0.5f;
            var e = new Vector3(
                MathF.Abs(s.ax.x) * s.h.x + MathF.Abs(s.ay.x) * s.h.y + MathF.Abs(s.az.x) * s.h.z,
                MathF.Abs(s.ax.y) * s.h.x + MathF.Abs(s.ay.y) * s.h.y + MathF.Abs(s.az.y) * s.h.z,
                MathF.Abs(s.ax.z) * s.h.x + MathF.Abs(s.ay.z) * s.h.y + MathF.Abs(s.az.z) * s.h.z);
            s.min = s.c - e;
            s.max = s.c + e;
        }

        /// A capsule around centre c along axis, of the given radius and total height (Unity's: height includes the caps).
        internal static void Capsule(Vector3 c, Vector3 axis, float radius, float height, ref ColliderShape s)
        {
            axis = Unit(axis, Vector3.up);
            float half = MathF.Max(0f, height * 0.5f - radius);
            s.kind = 2;
            s.c = c;
            s.r = radius;
            s.p0 = c - axis * half;
            s.p1 = c + axis * half;
            var e = new Vector3(radius, radius, radius);
            s.min = Vector3.Min(s.p0, s.p1) - e;
            s.max = Vector3.Max(s.p0, s.p1) + e;
        }

        static Vector3 Unit(Vector3 v, Vector3 fallback)
        {
            float m = MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return m > 1e-12f ? v / m : fallback;
        }

        // ---- broad phase ----

        internal static void BeginQuery() => mark++;

        /// Adds the live colliders whose AABB meets [min, max] and that pass the filters (once per query).
        internal static void Gather(Vector3 min, Vector3 max, List<Collider> into, int mask, bool solids, bool triggers, Transform skip)
        {
            int x0 = CellOf(min.x), y0 = CellOf(min.y), z0 = CellOf(min.z);
            int x1 = CellOf(max.x), y1 = CellOf(max.y), z1 = CellOf(max.z);
            long n = (long)(x1 - x0 + 1) * (y1 - y0 + 1) * (z1 - z0 + 1);
            if (n > MaxScan || n > all.Count)
            {
                foreach (var c in all) Consider(c, min, max, into, mask, solids, triggers, skip);
                return;
            }
            foreach (var c in bigs) Consider(c, min, max, into, mask, solids, triggers, skip);
            for (int x = x0; x <= x1; x++)
                for (int y = y0; y <= y1; y++)
                    for (int z = z0; z <= z1; z++)
                        if (grid.TryGetValue(Key(x, y, z), out var list))
                            foreach (var c in list) Consider(c, min, max, into, mask, solids, triggers, skip);
        }

        static void Consider(Collider c, Vector3 min, Vector3 max, List<Collider> into, int mask, bool solids, bool triggers, Transform skip)
        {
            if (c.mark == mark) return;
            ref var s = ref c.shape;
            if (s.kind == 0 || s.max.x < min.x || s.min.x > max.x || s.max.y < min.y || s.min.y > max.y || s.max.z < min.z || s.min.z > max.z) return;
            c.mark = mark;
            if (!(c.isTrigger ? triggers : solids)) return;
            var go = c.gameObject;
            if ((mask & (1 << go.layer)) == 0 || !c.enabled || !go.activeInHierarchy) return;
            if (skip != null && c.transform.IsChildOf(skip)) return;
            into.Add(c);
        }

        // ---- queries ----

        /// Ray (r = 0, a = b), sphere (a = b) or capsule cast: the nearest hit; colliders it starts inside are left out.
        internal static bool Cast(Vector3 a, Vector3 b, float r, Vector3 dir, float maxDist, int mask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            float len = dir.magnitude;
            if (!(len > 1e-12f) || !(maxDist >= 0f) || float.IsNaN(maxDist) || !Finite(a) || !Finite(b)) return false;
            dir /= len;
            float L = MathF.Min(maxDist, 100000f);
            Flush();
            var list = scratch;
            list.Clear();
            BeginQuery();
            bool triggers = q != QueryTriggerInteraction.Ignore;
            var e = new Vector3(r, r, r);
            Vector3 lo = Vector3.Min(a, b) - e, hi = Vector3.Max(a, b) + e;
            int chunks = (int)MathF.Ceiling(L / Cell);
            if (chunks > 64) Gather(Vector3.Min(lo, lo + dir * L), Vector3.Max(hi, hi + dir * L), list, mask, true, triggers, null);
            else
            {
                if (chunks < 1) chunks = 1;
                for (int k = 0; k < chunks; k++)
                {
                    Vector3 s0 = dir * (L * k / chunks), s1 = dir * (L * (k + 1) / chunks);
                    Gather(Vector3.Min(lo + s0, lo + s1), Vector3.Max(hi + s0, hi + s1), list, mask, true, triggers, null);
                }
            }
            bool ray = r <= 0f && (a - b).sqrMagnitude == 0f;
            Vector3 mid = (a + b) * 0.5f;
            var ext = new Vector3(MathF.Abs(b.x - a.x) * 0.5f + r, MathF.Abs(b.y - a.y) * 0.5f + r, MathF.Abs(b.z - a.z) * 0.5f + r);
            float best = L;
            bool found = false;
            foreach (var c in list)
            {
                ref var s = ref c.shape;
                if (!RayAabb(mid, dir, s.min - ext, s.max + ext, best)) continue;
                float t; Vector3 n, p;
                bool ok = ray && s.kind == 1 ? RayBox(s, a, dir, best, out t, out n, out p) : Sweep(s, a, b, r, dir, best, false, out t, out n, out p);
                if (!ok || (found && t >= best)) continue;
                best = t;
                found = true;
                hit.d = t; hit.n = n; hit.p = p; hit.c = c;
            }
            list.Clear();
            return found;
        }

        internal static bool CheckCapsule(Vector3 a, Vector3 b, float r, int mask, bool triggers)
        {
            if (!Finite(a) || !Finite(b)) return false;
            Flush();
            var list = scratch;
            list.Clear();
            BeginQuery();
            var e = new Vector3(r, r, r);
            Gather(Vector3.Min(a, b) - e, Vector3.Max(a, b) + e, list, mask, true, triggers, null);
            bool any = false;
            foreach (var c in list)
                if (Distance(c.shape, a, b, out _, out _, out _) < r) { any = true; break; }
            list.Clear();
            return any;
        }

        internal static Collider[] OverlapBox(Vector3 center, Vector3 half)
        {
            Flush();
            var list = scratch;
            list.Clear();
            BeginQuery();
            half = new Vector3(MathF.Abs(half.x), MathF.Abs(half.y), MathF.Abs(half.z));
            Gather(center - half, center + half, list, Physics.AllLayers, true, true, null);
            var box = new ColliderShape { kind = 1, c = center, ax = Vector3.right, ay = Vector3.up, az = Vector3.forward, h = half };
            var found = new List<Collider>();
            foreach (var c in list)
            {
                ref var s = ref c.shape;
                if (s.kind == 1 ? BoxesMeet(center, half, s) : Distance(box, s.p0, s.p1, out _, out _, out _) <= s.r) found.Add(c);
            }
            list.Clear();
            return found.ToArray();
        }

        // ---- narrow phase ----

        /// Distance from segment ab to the solid (negative inside a capsule); ps on the segment, pt on the solid's
        /// surface, n the unit direction from the solid to the segment (zero when the segment meets a box).
        internal static float Distance(in ColliderShape s, Vector3 a, Vector3 b, out Vector3 ps, out Vector3 pt, out Vector3 n)
        {
            if (s.kind == 1)
            {
                float rx = a.x - s.c.x, ry = a.y - s.c.y, rz = a.z - s.c.z;
                float ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z;
                float lax = rx * s.ax.x + ry * s.ax.y + rz * s.ax.z, lay = rx * s.ay.x + ry * s.ay.y + rz * s.ay.z, laz = rx * s.az.x + ry * s.az.y + rz * s.az.z;
                float dx = ux * s.ax.x + uy * s.ax.y + uz * s.ax.z, dy = ux * s.ay.x + uy * s.ay.y + uz * s.ay.z, dz = ux * s.az.x + uy * s.az.y + uz * s.az.z;
                float t = SegBoxParam(lax, lay, laz, dx, dy, dz, s.h.x, s.h.y, s.h.z);
                float px = lax + dx * t, py = lay + dy * t, pz = laz + dz * t;
                float qx = Math.Clamp(px, -s.h.x, s.h.x), qy = Math.Clamp(py, -s.h.y, s.h.y), qz = Math.Clamp(pz, -s.h.z, s.h.z);
                float ex = px - qx, ey = py - qy, ez = pz - qz;
                float d = MathF.Sqrt(ex * ex + ey * ey + ez * ez);
                ps = new Vector3(a.x + ux * t, a.y + uy * t, a.z + uz * t);
                pt = s.c + s.ax * qx + s.ay * qy + s.az * qz;
                n = d > 1e-9f ? (s.ax * ex + s.ay * ey + s.az * ez) / d : Vector3.zero;
                return d;
            }
            else
            {
                float d2 = SegSeg(a, b, s.p0, s.p1, out ps, out var q);
                float d = MathF.Sqrt(d2);
                n = d > 1e-9f ? (ps - q) / d : Vector3.zero;
                pt = q + n * s.r;
                return d - s.r;
            }
        }

        /// Conservative advancement of the capsule ab (radius r) along unit dir: the distance to the solid is convex in
        /// the travel, so each Newton step from the near side stays short of the contact. blockInside: a start inside
        /// counts as a hit at 0 when moving further in (the controller), else the collider is left out (queries).
        internal static bool Sweep(in ColliderShape s, Vector3 a, Vector3 b, float r, Vector3 dir, float maxT, bool blockInside,
                                   out float t, out Vector3 n, out Vector3 p)
        {
            t = 0f;
            float sep = 0f;
            n = p = Vector3.zero;
            for (int it = 0; it < 64; it++)
            {
                var o = dir * t;
                sep = Distance(s, a + o, b + o, out _, out p, out n) - r;
                if (it == 0 && sep <= 0f)
                {
                    if (!blockInside) return false;
                    if (n.sqrMagnitude < 0.5f) n = PenetrationNormal(s, a, b, out _);
                    return Vector3.Dot(dir, n) < -1e-5f;
                }
                float approach = -Vector3.Dot(dir, n);
                if (approach <= 1e-6f) return false;   // moving away or along: by convexity it never gets closer
                if (sep <= SweepEps) return true;
                t += sep / approach;
                if (t > maxT) return false;
            }
            return sep <= 1e-3f;
        }

        /// Ray against an oriented box by slabs in the box's frame; a ray starting inside misses.
        static bool RayBox(in ColliderShape s, Vector3 o, Vector3 d, float maxT, out float t, out Vector3 n, out Vector3 p)
        {
            t = 0; n = p = Vector3.zero;
            var r = o - s.c;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity, sign = 0f;
            int axis = -1;
            if (!Slab(Vector3.Dot(r, s.ax), Vector3.Dot(d, s.ax), s.h.x, 0, ref t0, ref t1, ref axis, ref sign)) return false;
            if (!Slab(Vector3.Dot(r, s.ay), Vector3.Dot(d, s.ay), s.h.y, 1, ref t0, ref t1, ref axis, ref sign)) return false;
            if (!Slab(Vector3.Dot(r, s.az), Vector3.Dot(d, s.az), s.h.z, 2, ref t0, ref t1, ref axis, ref sign)) return false;
            if (axis < 0 || t0 < 0f || t0 > maxT) return false;
            t = t0;
            n = (axis == 0 ? s.ax : axis == 1 ? s.ay : s.az) * sign;
            p = o + d * t;
            return true;
        }

        static bool Slab(float o, float d, float h, int i, ref float t0, ref float t1, ref int axis, ref float sign)
        {
            if (MathF.Abs(d) < 1e-12f) return o >= -h && o <= h;
            float inv = 1f / d, a = (-h - o) * inv, b = (h - o) * inv, sg = -1f;
            if (a > b) { (a, b) = (b, a); sg = 1f; }
            if (a > t0) { t0 = a; axis = i; sign = sg; }
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxT)
        {
            float t0 = 0f, t1 = maxT;
            return Slab1(o.x, d.x, min.x, max.x, ref t0, ref t1) && Slab1(o.y, d.y, min.y, max.y, ref t0, ref t1) && Slab1(o.z, d.z, min.z, max.z, ref t0, ref t1);
        }

        static bool Slab1(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (MathF.Abs(d) < 1e-12f) return o >= lo && o <= hi;
            float inv = 1f / d, a = (lo - o) * inv, b = (hi - o) * inv;
            if (a > b) (a, b) = (b, a);
            if (a > t0) t0 = a;
            if (b < t1) t1 = b;
            return t0 <= t1;
        }

        /// The parameter t in [0,1] of the point of segment a + t d nearest the box [-h, h]: the squared distance is
        /// a quadratic between the points where the segment crosses a face plane, minimised piece by piece.
        static float SegBoxParam(float ax, float ay, float az, float dx, float dy, float dz, float hx, float hy, float hz)
        {
            Span<float> ts = stackalloc float[8];
            int n = 0;
            ts[n++] = 0f;
            Breaks(ax, dx, hx, ts, ref n);
            Breaks(ay, dy, hy, ts, ref n);
            Breaks(az, dz, hz, ts, ref n);
            ts[n++] = 1f;
            for (int i = 1; i < n; i++)
            {
                float v = ts[i];
                int j = i - 1;
                while (j >= 0 && ts[j] > v) { ts[j + 1] = ts[j]; j--; }
                ts[j + 1] = v;
            }
            float best = float.MaxValue, bt = 0f;
            for (int k = 0; k + 1 < n; k++)
            {
                float t0 = ts[k], t1 = ts[k + 1], tm = 0.5f * (t0 + t1);
                float A = 0f, B = 0f;
                Coef(ax, dx, hx, tm, ref A, ref B);
                Coef(ay, dy, hy, tm, ref A, ref B);
                Coef(az, dz, hz, tm, ref A, ref B);
                float t = A > 1e-24f ? Math.Clamp(-B / A, t0, t1) : t0;
                float f = Excess(ax + dx * t, hx) + Excess(ay + dy * t, hy) + Excess(az + dz * t, hz);
                if (f < best) { best = f; bt = t; }
            }
            return bt;
        }

        static void Breaks(float a, float d, float h, Span<float> ts, ref int n)
        {
            if (MathF.Abs(d) < 1e-12f) return;
            float inv = 1f / d, t = (h - a) * inv;
            if (t > 0f && t < 1f) ts[n++] = t;
            t = (-h - a) * inv;
            if (t > 0f && t < 1f) ts[n++] = t;
        }

        static void Coef(float a, float d, float h, float tm, ref float A, ref float B)
        {
            float x = a + d * tm;
            if (x > h) { A += d * d; B += d * (a - h); }
            else if (x < -h) { A += d * d; B += d * (a + h); }
        }

        static float Excess(float x, float h)
        {
            float e = x > h ? x - h : x < -h ? -h - x : 0f;
            return e * e;
        }

        /// Closest points of segments p1q1 and p2q2; returns their squared distance.
        static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { s = t = 0f; }
            else if (a <= 1e-12f) { s = 0f; t = Math.Clamp(f / e, 0f, 1f); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-7f * a * e ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                    else if (t > 1f) { t = 1f; s = Math.Clamp((b - c) / a, 0f, 1f); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).sqrMagnitude;
        }

        /// For a segment that meets the solid: the direction that frees it soonest, and how far (core only).
        internal static Vector3 PenetrationNormal(in ColliderShape s, Vector3 a, Vector3 b, out float push)
        {
            if (s.kind == 1)
            {
                Vector3 ra = a - s.c, rb = b - s.c;
                push = float.MaxValue;
                var best = Vector3.up;
                Try(Vector3.Dot(ra, s.ax), Vector3.Dot(rb, s.ax), s.h.x, s.ax, ref push, ref best);
                Try(Vector3.Dot(ra, s.ay), Vector3.Dot(rb, s.ay), s.h.y, s.ay, ref push, ref best);
                Try(Vector3.Dot(ra, s.az), Vector3.Dot(rb, s.az), s.h.z, s.az, ref push, ref best);
                return best;
            }
            var m = (a + b) * 0.5f - (s.p0 + s.p1) * 0.5f;
            m.y = 0f;
            push = s.r;
            return m.sqrMagnitude > 1e-10f ? m.normalized : Vector3.right;
        }

        static void Try(float la, float lb, float h, Vector3 axis, ref float push, ref Vector3 best)
        {
            float plus = h - MathF.Min(la, lb), minus = MathF.Max(la, lb) + h;
            if (plus < push) { push = plus; best = axis; }
            if (minus < push) { push = minus; best = -axis; }
        }

        /// The contact point on the solid for the segment ab: the middle of the stretch of ab nearest to it
        /// (a capsule along a wall touches it along a line; this reports its middle).
        internal static Vector3 ContactPoint(in ColliderShape s, Vector3 a, Vector3 b)
        {
            float dmin = Distance(s, a, b, out var ps, out var pt, out _);
            var ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-8f) return pt;
            float tm = Math.Clamp(Vector3.Dot(ps - a, ab) / l2, 0f, 1f), lim = dmin + 0.002f;
            float lo = Edge(s, a, ab, tm, 0f, lim), hi = Edge(s, a, ab, tm, 1f, lim);
            return Closest(s, a + ab * (0.5f * (lo + hi)));
        }

        static float Edge(in ColliderShape s, Vector3 a, Vector3 ab, float inner, float outer, float lim)
        {
            if (PointDistance(s, a + ab * outer) <= lim) return outer;
            for (int i = 0; i < 24; i++)
            {
                float m = 0.5f * (inner + outer);
                if (PointDistance(s, a + ab * m) <= lim) inner = m; else outer = m;
            }
            return inner;
        }

        static float PointDistance(in ColliderShape s, Vector3 p) => Distance(s, p, p, out _, out _, out _);
        static Vector3 Closest(in ColliderShape s, Vector3 p) { Distance(s, p, p, out _, out var pt, out _); return pt; }

        /// The most upward face of a box that the point lies on (for standing on edges); the normal itself otherwise.
        internal static Vector3 SupportNormal(in ColliderShape s, Vector3 point, Vector3 normal)
        {
            if (s.kind != 1) return normal;
            var r = point - s.c;
            var best = normal;
            Face(Vector3.Dot(r, s.ax), s.h.x, s.ax, ref best);
            Face(Vector3.Dot(r, s.ay), s.h.y, s.ay, ref best);
            Face(Vector3.Dot(r, s.az), s.h.z, s.az, ref best);
            return best;
        }

        static void Face(float x, float h, Vector3 axis, ref Vector3 best)
        {
            const float tol = 2e-3f;
            if (MathF.Abs(x - h) < tol && axis.y > best.y) best = axis;
            if (MathF.Abs(x + h) < tol && -axis.y > best.y) best = -axis;
        }

        /// Separating-axis test of a world-aligned box (centre ca, half ea) against an oriented box.
        static bool BoxesMeet(Vector3 ca, Vector3 ea, in ColliderShape s)
        {
            Span<float> R = stackalloc float[9], AR = stackalloc float[9];
            Span<float> t = stackalloc float[3], a = stackalloc float[3], b = stackalloc float[3];
            Vector3 u0 = s.ax, u1 = s.ay, u2 = s.az;
            R[0] = u0.x; R[1] = u1.x; R[2] = u2.x;
            R[3] = u0.y; R[4] = u1.y; R[5] = u2.y;
            R[6] = u0.z; R[7] = u1.z; R[8] = u2.z;
            for (int i = 0; i < 9; i++) AR[i] = MathF.Abs(R[i]) + 1e-6f;
            var d = s.c - ca;
            t[0] = d.x; t[1] = d.y; t[2] = d.z;
            a[0] = ea.x; a[1] = ea.y; a[2] = ea.z;
            b[0] = s.h.x; b[1] = s.h.y; b[2] = s.h.z;
            for (int i = 0; i < 3; i++)
                if (MathF.Abs(t[i]) > a[i] + b[0] * AR[i * 3] + b[1] * AR[i * 3 + 1] + b[2] * AR[i * 3 + 2]) return false;
            for (int j = 0; j < 3; j++)
                if (MathF.Abs(t[0] * R[j] + t[1] * R[3 + j] + t[2] * R[6 + j]) > a[0] * AR[j] + a[1] * AR[3 + j] + a[2] * AR[6 + j] + b[j]) return false;
            for (int i = 0; i < 3; i++)
            {
                int i0 = (i + 1) % 3, i1 = (i + 2) % 3;
                for (int j = 0; j < 3; j++)
                {
                    int j0 = (j + 1) % 3, j1 = (j + 2) % 3;
                    float ra = a[i0] * AR[i1 * 3 + j] + a[i1] * AR[i0 * 3 + j];
                    float rb = b[j0] * AR[i * 3 + j1] + b[j1] * AR[i * 3 + j0];
                    if (MathF.Abs(t[i1] * R[i0 * 3 + j] - t[i0] * R[i1 * 3 + j]) > ra + rb) return false;
                }
            }
            return true;
        }
    }

    /// CharacterController.Move: an up pass (the rise asked for plus the step height), a side pass that slides along
    /// walls and climbs walkable slopes, and a down pass (the fall asked for plus the step, extended down slopes and
    /// stairs while grounded); a step that ends on a steep face is redone without it. Every pass is a swept capsule,
    /// so fast moves do not tunnel.
    internal static class ControllerMotion
    {
        const float Gap = 0.01f;   // kept between the capsule and what it rests on or leans against

        struct Contact { public float t; public Vector3 n, p; public Collider c; }

        static readonly List<Collider> near = new List<Collider>(), touched = new List<Collider>();
        static readonly List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
        static readonly List<Vector3> ways = new List<Vector3>();
        static float half, rad, cosLimit, tanLimit, stepHeight;
        static CharacterController cc;

        internal static CollisionFlags Move(CharacterController controller, Vector3 motion)
        {
            if (!controller.enabled || !controller.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            if (!float.IsFinite(motion.x) || !float.IsFinite(motion.y) || !float.IsFinite(motion.z)) return CollisionFlags.None;
            PhysicsWorld.Flush();
            cc = controller;
            var tr = cc.transform;
            var me = default(ColliderShape);
            cc.Build(ref me);
            Vector3 start = (me.p0 + me.p1) * 0.5f;
            half = (me.p1.y - me.p0.y) * 0.5f;
            rad = me.r + Gap;
            float limit = Math.Clamp(cc.slopeLimit, 0f, 89f) * MathF.PI / 180f;
            cosLimit = MathF.Cos(limit) - 1e-4f;
            tanLimit = MathF.Min(MathF.Tan(limit), 10f);
            bool wasGrounded = cc.isGrounded;
            var flat = new Vector3(motion.x, 0f, motion.z);
            float hLen = flat.magnitude, step = stepHeight = MathF.Max(0f, cc.stepOffset);
            float stepUp = wasGrounded && hLen > 1e-6f && step > 0f ? step + Gap : 0f;

            float reach = 2f * motion.magnitude + 2f * step + hLen * tanLimit + MathF.Max(cc.skinWidth, 0f) + 0.25f;
            var ext = new Vector3(rad + reach, half + rad + reach, rad + reach);
            near.Clear();
            PhysicsWorld.BeginQuery();
            PhysicsWorld.Gather(start - ext, start + ext, near, Physics.AllLayers, true, false, tr);

            var pos = start;
            Depenetrate(ref pos);
            var from = pos;
            hits.Clear();
            var flags = Passes(ref pos, flat, motion.y, stepUp, wasGrounded, out bool badStep);
            if (badStep)
            {
                pos = from;
                hits.Clear();
                flags = Passes(ref pos, flat, motion.y, 0f, wasGrounded, out _);
            }
            bool grounded = (flags & CollisionFlags.Below) != 0;
            if (!grounded && motion.y <= 0f && cc.skinWidth > 0f && SweepAll(pos, Vector3.down, cc.skinWidth, out _)) grounded = true;
            cc.isGrounded = grounded;

            var delta = pos - start;
            if (delta.x != 0f || delta.y != 0f || delta.z != 0f) tr.position += delta;

            // triggers the capsule overlaps now and did not after the last Move
            touched.Clear();
            PhysicsWorld.BeginQuery();
            var e = new Vector3(me.r, half + me.r, me.r);
            PhysicsWorld.Gather(pos - e, pos + e, touched, Physics.AllLayers, false, true, tr);
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            var inside = cc.inside ??= new HashSet<Collider>();
            var entered = new List<Collider>();
            var now = new HashSet<Collider>();
            foreach (var t in touched)
                if (PhysicsWorld.Distance(t.shape, a, b, out _, out _, out _) < me.r)
                {
                    now.Add(t);
                    if (!inside.Contains(t)) entered.Add(t);
                }
            inside.Clear();
            inside.UnionWith(now);
            touched.Clear();
            near.Clear();

            var sent = hits.ToArray();
            hits.Clear();
            var self = controller;
            cc = null;
            var go = self.gameObject;
            foreach (var h in sent) go.Message("OnControllerColliderHit", h);
            foreach (var t in entered)
            {
                if (!t) continue;
                t.gameObject.Message("OnTriggerEnter", self);
                if (go) go.Message("OnTriggerEnter", t);
            }
            return flags;
        }

        static CollisionFlags Passes(ref Vector3 pos, Vector3 flat, float v, float stepUp, bool wasGrounded, out bool badStep)
        {
            badStep = false;
            var flags = CollisionFlags.None;
            float startY = pos.y;

            // up: the rise asked for, then the step height
            float vUp = MathF.Max(v, 0f), up = vUp + stepUp, upDone = up;
            if (up > 0f && SweepAll(pos, Vector3.up, up, out var hu))
            {
                upDone = hu.t;
                if (vUp > 0f && hu.t < vUp + 1e-4f) { flags |= CollisionFlags.Above; Record(hu, pos + Vector3.up * hu.t, Vector3.up); }
            }
            pos.y += upDone;
            float stepUsed = MathF.Max(0f, upDone - vUp);

            // sideways
            var before = pos;
            if (flat.sqrMagnitude > 1e-12f) flags |= Slide(ref pos, flat);
            float moved = MathF.Sqrt((pos.x - before.x) * (pos.x - before.x) + (pos.z - before.z) * (pos.z - before.z));

            // down: the fall asked for plus the step; while grounded, also as far as a walkable slope (or a stair
            // of one) drops over the move. An edge higher than a step above the feet is not stood on: the capsule
            // moves off it sideways, just enough to pass it, and goes on down.
            float down = stepUsed + MathF.Max(-v, 0f);
            float dropLeft = down + (wasGrounded && v <= 0f ? moved * tanLimit + 0.02f : 0f), dropped = 0f;
            float feet = startY - half - rad + Gap;
            for (int i = 0; i < 4 && dropLeft > 1e-6f; i++)
            {
                if (!SweepAll(pos, Vector3.down, dropLeft, out var hd))
                {
                    pos.y -= MathF.Max(0f, down - dropped);
                    break;
                }
                if (hd.n.y < cosLimit && hd.c.shape.kind == 2)
                {
                    // the steep side of a capsule or sphere is not stood on: the fall asked for goes on down along it
                    pos.y -= hd.t;
                    dropped += hd.t;
                    dropLeft -= hd.t;
                    flags |= CollisionFlags.Sides;
                    Record(hd, pos, Vector3.down);
                    var along = (Vector3.down + hd.n * hd.n.y).normalized;
                    float fall = down - dropped;
                    if (fall <= 1e-6f || along.y > -1e-3f) break;
                    float len = fall / -along.y;
                    if (SweepAll(pos, along, len, out var hs)) len = hs.t;
                    pos += along * len;
                    dropped -= along.y * len;
                    dropLeft += along.y * len;
                    continue;
                }
                if (hd.n.y < cosLimit && hd.p.y - feet > stepHeight + 1e-3f)
                {
                    pos.y -= hd.t;
                    dropped += hd.t;
                    dropLeft -= hd.t;
                    flags |= CollisionFlags.Sides;
                    Record(hd, pos, Vector3.down);
                    var away = new Vector3(hd.n.x, 0f, hd.n.z);
                    float m = away.magnitude;
                    if (m < 1e-4f) break;
                    away /= m;
                    float push = rad * (1f - m) + 1e-3f;
                    if (SweepAll(pos, away, push, out var hs)) { pos += away * hs.t; break; }
                    pos += away * push;
                    continue;
                }
                var face = PhysicsWorld.SupportNormal(hd.c.shape, hd.p, hd.n);
                if (dropped + hd.t > down + 1e-5f && face.y < cosLimit)
                {
                    pos.y -= MathF.Max(0f, down - dropped);
                    break;
                }
                pos.y -= hd.t;
                flags |= CollisionFlags.Below;
                Record(hd, pos, Vector3.down);
                // a step may not land on a steep face
                if (stepUsed > 0f && face.y < cosLimit && pos.y > startY + 1e-3f) badStep = true;
                break;
            }
            return flags;
        }

        static float Tan(Vector3 n) => n.y > 1e-3f ? MathF.Sqrt(MathF.Max(0f, 1f - n.y * n.y)) / n.y : 1000f;

        static CollisionFlags Slide(ref Vector3 pos, Vector3 flat)
        {
            var flags = CollisionFlags.None;
            var rem = flat;
            var want = flat.normalized;
            for (int i = 0; i < 6; i++)
            {
                float len = rem.magnitude;
                if (len < 1e-6f) break;
                var dir = rem / len;
                if (!SweepAll(pos, dir, len, out var h)) { pos += rem; break; }
                pos += dir * h.t;
                rem = dir * (len - h.t);
                Record(h, pos, dir);
                var n = h.n;
                if (n.y >= cosLimit && n.y > 0.05f)
                {
                    // a walkable slope: keep going across, rising along it
                    float into = Vector3.Dot(rem, n);
                    if (into < 0f) rem.y -= into / n.y;
                }
                else
                {
                    // a wall: slide along it
                    flags |= CollisionFlags.Sides;
                    var nf = new Vector3(n.x, 0f, n.z);
                    float m = nf.magnitude;
                    if (m < 1e-4f) break;
                    nf /= m;
                    float into = Vector3.Dot(rem, nf);
                    if (into < 0f) rem -= nf * into;
                }
                if (rem.x * want.x + rem.z * want.z <= 1e-6f) break;   // never turned back
            }
            return flags;
        }

        /// The nearest contact of the capsule (centre pos) moved along dir up to len, against the gathered colliders.
        static bool SweepAll(Vector3 pos, Vector3 dir, float len, out Contact hit)
        {
            hit = new Contact { t = len };
            bool found = false;
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            foreach (var c in near)
            {
                if (!PhysicsWorld.Sweep(c.shape, a, b, rad, dir, hit.t, true, out float t, out var n, out var p)) continue;
                if (!found || t < hit.t - 1e-6f || (t <= hit.t + 1e-6f && Vector3.Dot(dir, n) < Vector3.Dot(dir, hit.n)))
                {
                    hit = new Contact { t = t, n = n, p = p, c = c };
                    found = true;
                }
            }
            return found;
        }

        /// Pushes the capsule out of what it has sunk into (a teleport, something moved onto it), all overlaps together:
        /// each pass takes, of the ways out of each collider it overlaps (the contact normal, radially out of a capsule
        /// or sphere, a box's faces, up, sideways), the one that leaves the least to do (its length plus the overlap left
        /// with everything near), never a push downward that passes into something it does not overlap (a floor).
        static void Depenetrate(ref Vector3 pos)
        {
            for (int pass = 0; pass < 8; pass++)
            {
                float bestCost = float.MaxValue;
                var best = pos;
                foreach (var c in near)
                {
                    if (Depth(c, pos) <= 0f) continue;
                    Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
                    PhysicsWorld.Distance(c.shape, a, b, out _, out _, out var n);
                    ways.Clear();
                    if (n.sqrMagnitude > 0.5f) ways.Add(n);
                    ref var s = ref c.shape;
                    if (s.kind == 1) { ways.Add(s.ax); ways.Add(-s.ax); ways.Add(s.ay); ways.Add(-s.ay); ways.Add(s.az); ways.Add(-s.az); }
                    else
                    {
                        if (n.sqrMagnitude < 0.5f) n = PhysicsWorld.PenetrationNormal(s, a, b, out _);
                        var side = new Vector3(n.x, 0f, n.z);
                        if (side.sqrMagnitude > 1e-8f) ways.Add(side.normalized);
                        ways.Add(Vector3.up);
                    }
                    foreach (var dir in ways)
                    {
                        float len = Clearance(s, pos, dir);
                        if (!(len < float.MaxValue)) continue;
                        var to = pos + dir * len;
                        float cost = len;
                        foreach (var o in near) cost += Depth(o, to);
                        if (cost >= bestCost || (dir.y < -1e-3f && Blocked(pos, dir, len, c))) continue;
                        bestCost = cost;
                        best = to;
                    }
                }
                if (bestCost == float.MaxValue) break;
                pos = best;
            }
        }

        /// How far the capsule (centre pos) is sunk into c; 0 when clear.
        static float Depth(Collider c, Vector3 pos)
        {
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            float d = PhysicsWorld.Distance(c.shape, a, b, out _, out _, out var n);
            if (d >= rad - 2e-3f) return 0f;
            if (n.sqrMagnitude < 0.5f && c.shape.kind == 1) { PhysicsWorld.PenetrationNormal(c.shape, a, b, out float core); return core + rad; }
            return rad - d;
        }

        /// How far the capsule must move along dir to clear the solid (the distance is convex along a line, so the
        /// overlap is one stretch of it: bracket its end, then bisect); MaxValue if not within 100 m.
        static float Clearance(in ColliderShape s, Vector3 pos, Vector3 dir)
        {
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            float lo = 0f, hi = 0.05f;
            while (PhysicsWorld.Distance(s, a + dir * hi, b + dir * hi, out _, out _, out _) < rad)
            {
                lo = hi;
                hi *= 2f;
                if (hi > 100f) return float.MaxValue;
            }
            for (int i = 0; i < 24; i++)
            {
                float m = 0.5f * (lo + hi);
                if (PhysicsWorld.Distance(s, a + dir * m, b + dir * m, out _, out _, out _) < rad) lo = m; else hi = m;
            }
            return hi;
        }

        /// Whether moving the capsule along dir by len runs into (or further into) a collider other than the one it leaves.
        static bool Blocked(Vector3 pos, Vector3 dir, float len, Collider leaving)
        {
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            foreach (var c in near)
                if (c != leaving && PhysicsWorld.Sweep(c.shape, a, b, rad, dir, len, true, out _, out _, out _)) return true;
            return false;
        }

        static void Record(in Contact h, Vector3 pos, Vector3 dir)
        {
            foreach (var x in hits) if (x.collider == (object)h.c) return;
            Vector3 a = pos - Vector3.up * half, b = pos + Vector3.up * half;
            hits.Add(new ControllerColliderHit
            {
                controller = cc, collider = h.c, point = PhysicsWorld.ContactPoint(h.c.shape, a, b),
                normal = h.n, moveDirection = dir, moveLength = h.t
            });
        }
    }
}
