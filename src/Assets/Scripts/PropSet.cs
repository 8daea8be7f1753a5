/*
 * Holds asset references for map props, vegetation and NPCs, plus static helpers that spawn and
 * fit props. Place instantiates a prefab under a parent, turns it by yaw, optionally rescales it
 * to a target height, sets it down so its lowest rendered point sits at the requested height, and
 * can call Solidify to add mesh colliders. Place and FaceSeat measure objects through Bounds, the
 * world-space union of their child renderers.
 */
using UnityEngine;

namespace Bihar
{
    /// <summary>Static props and vegetation used to dress the maps.</summary>
    [CreateAssetMenu(menuName = "Bihar/Prop Set")]
    public class PropSet : ScriptableObject
    {
        public GameObject monoblocChair, bench, lpgTank, enamelPot, brassPot, clayPot, plasticCrate, woodenCrate, jerrycan, basket, stool;
        public Material planks;

        // Vegetation
        public GameObject[] trees;
        public GameObject[] shrubs;
        public GameObject[] grassClumps;
        public Material[] leafCards;
        public Material treeBark;

        /// <summary>
        /// Every collider object made by Solidify and FurnitureBox is put on this layer.
        /// </summary>
        public const int BlockerLayer = 6; // "Props" — invisible walls, but not hand ray

        public static GameObject Place(GameObject prefab, Transform parent, Vector3 pos, float yaw, float height = 0, bool collide = false)
        {
            if (!prefab) return null;
            var go = Object.Instantiate(prefab, parent);
            go.transform.localPosition = pos;
            // The yaw is multiplied onto the prefab's own local rotation, so any rotation baked
            // into the prefab is kept.
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0) * prefab.transform.localRotation;

            var b = Bounds(go);
            // Scaling is uniform: a model 0.5 tall with height 1.5 has its scale multiplied by 3.
            // Bounds are measured again because scaling moves the base. The 0.001 guard skips flat
            // objects and those with no renderers, whose Bounds size is zero.
            if (height > 0 && b.size.y > 0.001f)
            {
                go.transform.localScale *= height / b.size.y;
                b = Bounds(go);
            }
            // Only the height changes: if the bottom of the bounds is 0.2 below the height of pos
            // in world space, the object rises by 0.2.
            go.transform.position += Vector3.up * (parent.TransformPoint(pos).y - b.min.y);

            if (collide) Solidify(go);

            foreach (var r in go.GetComponentsInChildren<Renderer>())
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            return go;
        }

        /// <summary>Invisible walls on every prop, following its own (walkable) top surface, marked <see cref="Furniture"/>.</summary>
        public static void Solidify(GameObject go)
        {
            // Furniture is added only once, even if Solidify runs again.
            if (!go.GetComponent<Furniture>()) go.AddComponent<Furniture>();
            foreach (var mf in go.GetComponentsInChildren<MeshFilter>())
            {
                if (!mf.sharedMesh) continue;
                // Each mesh gets its own child collider. The child keeps no world position, so it
                // takes on the mesh's transform exactly.
                var c = new GameObject("Collider") { layer = BlockerLayer };
                c.transform.SetParent(mf.transform, false);
                var mc = c.AddComponent<MeshCollider>();
                mc.sharedMesh = mf.sharedMesh;
            }
        }

        public static void FurnitureBox(Transform parent, Vector3 center, Vector3 size, bool parentIsFurniture = true)
        {
            if (parentIsFurniture && !parent.GetComponent<Furniture>()) parent.gameObject.AddComponent<Furniture>();
            var c = new GameObject("Collider") { layer = BlockerLayer };
            c.transform.SetParent(parent, false);
            // The center and size are in the parent's local space.
            c.transform.localPosition = center;
            var bc = c.AddComponent<BoxCollider>();
            bc.size = size;
        }

        /// <summary>Turn a third-party chair so its back faces away from where the sitter sits.</summary>
        public static void FaceSeat(GameObject chair, Vector3 seat, Vector3 sitterForward)
        {
            if (!chair) return;

            // Find the back: whichever side its upper half pokes out to. That asymmetry is what
            // makes a monobloc read as "back goes over there", so it's the only robust signal
            // for rotation-naive rigs.
            var pts = new System.Collections.Generic.List<Vector3>();
            // Only readable meshes give vertices, taken in world space. If no mesh is readable,
            // the chair is left as it is.
            foreach (var mf in chair.GetComponentsInChildren<MeshFilter>())
                if (mf.sharedMesh && mf.sharedMesh.isReadable)
                    foreach (var v in mf.sharedMesh.vertices) pts.Add(mf.transform.TransformPoint(v));
            var b = Bounds(chair);
            if (pts.Count == 0) return;

            // The upper part is everything above 72% of the bounds height, so a 1 m chair standing
            // at 0 uses the points above 0.72.
            float split = b.min.y + b.size.y * 0.72f;
            Vector3 upper = Vector3.zero; int n = 0;
            foreach (var p in pts) if (p.y > split) { upper += p; n++; }
            if (n == 0) return;
            upper /= n;

            // The back direction is the level offset of the upper centroid from the bounds center.
            // The method returns if either vector is near zero, since its angle would then be
            // undefined.
            Vector3 back = Vector3.ProjectOnPlane(upper - b.center, Vector3.up);
            Vector3 wantBack = -Vector3.ProjectOnPlane(sitterForward, Vector3.up);
            if (back.sqrMagnitude < 1e-4f || wantBack.sqrMagnitude < 1e-4f) return;

            // After turning about the bounds center, the chair is measured again and slid sideways
            // so its center lies 0.06 past the seat, toward the back.
            chair.transform.RotateAround(b.center, Vector3.up, Vector3.SignedAngle(back, wantBack, Vector3.up));
            b = Bounds(chair);
            Vector3 target = seat + wantBack.normalized * 0.06f;
            chair.transform.position += new Vector3(target.x - b.center.x, 0, target.z - b.center.z);
        }

        public static Bounds Bounds(GameObject go)
        {
            var rs = go.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            var b = rs[0].bounds;
            // rs[0] seeds the box, so the world origin is never included. Taking rs[0] in again
            // changes nothing.
            foreach (var r in rs) b.Encapsulate(r.bounds);
            return b;
        }

        [Header("NPCs")]
        public GameObject chaiwalaModel;
        public bool chaiwalaIsStandIn;
        public Texture2D standInTop, standInBottom, standInBody;
        public RuntimeAnimatorController npcController;
    }

    /// <summary>Marks a prop whose colliders are placed deliberately, so automatic walls leave it alone.</summary>
    public class Furniture : MonoBehaviour { }
}
