/*
 * Builds scene plumbing for drawn maps. SceneLink trigger boxes fade the screen and load another
 * scene, after storing a static arrival-marker name that the next scene's PlaceArrivingPlayer uses
 * to warp the player onto a marker made by Arrival. MapEdge rings a rectangle with four tall
 * invisible colliders on the blocker layer. SolidByDefault adds a BoxCollider to each visible mesh
 * under a root that has none, unless its name or material marks it passable, it sits under a
 * Furniture component, a blocker volume already encloses it, or its bounds look trivial. Audit
 * then logs props that seem to float and those the player can still walk through.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bihar
{
    /// <summary>Warp between drawn areas: walk into the doorway and you arrive in the next one.
    /// Scenes load by name. Leaves <see cref="pendingArrival"/> for the destination to pick up.</summary>
    public class SceneLink : MonoBehaviour
    {
        public string targetScene;
        public string arrivalName;
        public string message;

        /// <summary>
        /// Static so the name outlives SceneManager.LoadScene; PlaceArrivingPlayer clears it once
        /// read.
        /// </summary>
        public static string pendingArrival;
        /// <summary>
        /// Once set, further trigger entries during the fade cannot start a second load.
        /// </summary>
        bool used;

        /// <summary>
        /// pos is local to parent, and the trigger box is centred there with the given size.
        /// </summary>
        public static void Create(Transform parent, Vector3 pos, Vector3 size, string scene, string arrival, string message)
        {
            var go = new GameObject("SceneLink_" + scene);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            var col = go.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = size;
            var link = go.AddComponent<SceneLink>();
            link.targetScene = scene;
            link.arrivalName = arrival;
            link.message = message;
        }

        /// <summary>Where a link puts people.</summary>
        public static void Arrival(Transform parent, string name, Vector3 pos, float yaw)
        {
            // The marker is found later only by GameObject.Find on this name, so it must match the
            // arrival string a link carries; its yaw becomes the player's facing.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
        }

        void OnTriggerEnter(Collider other)
        {
            // GetComponentInParent lets any collider on the player or its children trigger the
            // link; all other colliders are ignored.
            if (used || !other.GetComponentInParent<PlayerController>()) return;
            used = true;
            Debug.Log($"[SceneLink] {name} entered by player at {other.transform.position} -> {targetScene}");
            StartCoroutine(Go());
        }

        IEnumerator Go()
        {
            var hud = Hud.Get();
            hud.Toast(message, 2.0f);
            // The load waits until the 0.6 s fade to black finishes, and the arrival name is
            // stored only just before the load.
            yield return hud.Fade(1, 0.6f);
            pendingArrival = arrivalName;
            SceneManager.LoadScene(targetScene);
        }

        /// <summary>Called by the interactor at scene start: if we arrived through a doorway,
        /// stand on the marker instead of the spawn pad.</summary>
        public static void PlaceArrivingPlayer(PlayerController player)
        {
            // GameObject.Find matches active objects by name, so if several share the name only
            // one is used.
            if (string.IsNullOrEmpty(pendingArrival)) return;
            var go = GameObject.Find(pendingArrival);
            Debug.Log($"[SceneLink] arriving at {pendingArrival}: {(go ? go.transform.position.ToString() : "NOT FOUND")}");
            // The name is cleared before the not-found return, so a missing marker leaves the
            // player on the spawn pad and is not retried in later scenes.
            pendingArrival = null;
            if (!go) return;
            player.Warp(go.transform.position, go.transform.eulerAngles.y);
            var fc = Object.FindFirstObjectByType<FollowCamera>();
            if (fc) fc.yaw = go.transform.eulerAngles.y;
        }
    }

    /// <summary>Invisible walls around a drawn map, so the edge is a fence, not a fall.</summary>
    public static class MapEdge
    {
        public static void Build(Transform parent, Rect area, float height = 40)
        {
            var root = new GameObject("MapBounds").transform;
            root.SetParent(parent, false);
            // t is the wall thickness. The walls sit just outside the rect and extend t past each
            // end so the corners close.
            float t = 2f;
            void Wall(Vector3 p, Vector3 size)
            {
                // The blocker layer lets InReach's linecasts pass through these walls and lets
                // SolidByDefault treat them as enclosing volumes.
                var w = new GameObject("Edge") { layer = PropSet.BlockerLayer };
                w.transform.SetParent(root, false);
                w.transform.localPosition = p;
                var bc = w.AddComponent<BoxCollider>();
                bc.size = size;
            }
            // The Rect's y axis maps to world z. For x 0..100 and y 0..50, the south wall is
            // centred at (50, 20, -1) with size (104, 40, 2) in the parent's local space.
            float cx = area.center.x, cz = area.center.y;
            Wall(new Vector3(cx, height / 2, area.yMin - t / 2), new Vector3(area.width + 2 * t, height, t));
            Wall(new Vector3(cx, height / 2, area.yMax + t / 2), new Vector3(area.width + 2 * t, height, t));
            Wall(new Vector3(area.xMin - t / 2, height / 2, cz), new Vector3(t, height, area.height + 2 * t));
            Wall(new Vector3(area.xMax + t / 2, height / 2, cz), new Vector3(t, height, area.height + 2 * t));
        }
    }

    /// <summary>
    /// House rule: any visible prop is a wall unless it is passable by name or material,
    /// already enclosed by a blocker, or part of something marked <see cref="Furniture"/>.
    /// </summary>
    public static class SolidByDefault
    {
        /// <summary>Visible things that must stay walkable on purpose: foliage, water bodies, rugs,
        /// wires, signage, broad ground planes. "Solid by default" would otherwise wall off every
        /// lawn and road in an open surface.</summary>
        static readonly string[] Passable = {
            "leaf", "leaves", "grass", "shrub", "frond", "wire", "line", "dash", "crease",
            "decal", "shadow", "water", "stream", "splash", "sign", "poster", "welcome", "paint",
            "stain", "road", "lane", "ground", "field", "crop", "path", "pave", "gravel", "puddle",
            "glass", "outfield", "pitch", "flag", "rangoli", "cloth", "tarp", "paper", "notice",
            "smoke", "glow", "led", "tube", "bulb", "rope", "hair", "weave"
        };

        public static int Apply(Transform root)
        {
            int added = 0;
            // Syncing first makes collider bounds reflect any transforms moved this frame before
            // they are read.
            Physics.SyncTransforms();
            var volumes = new System.Collections.Generic.List<Bounds>();
            foreach (var c in root.GetComponentsInChildren<Collider>())
                if (c.gameObject.layer == PropSet.BlockerLayer) volumes.Add(c.bounds);
            foreach (var mf in root.GetComponentsInChildren<MeshFilter>())
            {
                var go = mf.gameObject;
                // A mesh with a collider on itself or on any child is treated as already handled.
                if (!mf.sharedMesh || go.GetComponent<Collider>() || go.GetComponentInChildren<Collider>()) continue;
                if (IsPassable(go) || InFurniture(go.transform, root)) continue;
                var rr = go.GetComponent<Renderer>();
                if (!rr || !rr.enabled) continue;
                var bb = rr.bounds;
                // Already enclosed by a blocker volume.
                if (InsideAny(bb, volumes)) continue;
                // The thresholds below use absolute world Y, so they take the floor to be near
                // zero.
                if (bb.max.y < .12f) continue;                               // speck on the floor
                if (bb.size.y < .05f && bb.min.y < .2f) continue;            // flat strip in the earth
                if (Mathf.Max(bb.size.x, bb.size.z) < .03f) continue;        // hair / rope
                if (bb.min.y > 6) continue;                                   // canopy, beam, lantern
                // Unity fits a newly added BoxCollider to the object's mesh bounds.
                go.AddComponent<BoxCollider>();
                added++;
            }
            return added;
        }

        static bool InsideAny(Bounds b, System.Collections.Generic.List<Bounds> volumes)
        {
            foreach (var v in volumes)
            {
                // Expand(0.1) adds 0.1 to the size, about 5 cm per side; containing both corners
                // of an axis-aligned box means containing all of it.
                var e = v; e.Expand(0.1f);
                if (e.Contains(b.min) && e.Contains(b.max)) return true;
            }
            return false;
        }

        static bool IsPassable(GameObject go)
        {
            var name = go.name.ToLowerInvariant();
            // Matching is by substring on the lowercased name, so any name containing an entry,
            // such as "led", counts as passable.
            foreach (var p in Passable) if (name.Contains(p)) return true;
            var mr = go.GetComponent<Renderer>();
            if (mr && mr.sharedMaterial)
            {
                var m = mr.sharedMaterial.name.ToLowerInvariant();
                if (m.Contains("leaf") || m.Contains("grass") || m.Contains("foliage") || m.Contains("water")) return true;
                // On URP-style shaders, _Surface 1 means transparent, so see-through materials
                // stay passable.
                if (mr.sharedMaterial.HasProperty("_Surface") && mr.sharedMaterial.GetFloat("_Surface") > .5f) return true;
            }
            return false;
        }

        static bool InFurniture(Transform t, Transform root)
        {
            // The walk stops before root, so a Furniture component on root itself does not count.
            for (var cur = t; cur && cur != root; cur = cur.parent)
                if (cur.GetComponent<Furniture>()) return true;
            return false;
        }

        /// <summary>Runtime tripwire, two directions.
        /// (1) A floating prop with no floor under it is a support miss, not a planning miss.
        /// (2) A visible, tall, non-passable prop with no collider is a walk-through.</summary>
        public static void Audit(Transform root, int added)
        {
            Physics.SyncTransforms();
            var volumes = new System.Collections.Generic.List<Bounds>();
            foreach (var c in root.GetComponentsInChildren<Collider>())
                if (c.gameObject.layer == PropSet.BlockerLayer) volumes.Add(c.bounds);

            var floating = new System.Collections.Generic.List<string>();
            int passThrough = 0;
            var walkThrough = new System.Collections.Generic.List<string>();
            foreach (var r in root.GetComponentsInChildren<Renderer>())
            {
                var b = r.bounds;
                // "Tall" means raised between 0.3 m and 6 m above the floor with a footprint wider
                // than 8 cm.
                bool tall = b.min.y > .3f && b.min.y < 6 && Mathf.Max(b.size.x, b.size.z) > .08f;
                if (tall && !IsPassable(r.gameObject))
                {
                    // A 0.6 m ray from just above the bottom centre must hit something other than
                    // the prop itself to count as a floor.
                    bool floor = Physics.Raycast(new Vector3(b.center.x, b.min.y + .02f, b.center.z), Vector3.down, out var h, .6f)
                                 && h.collider.gameObject != r.gameObject;
                    // Any collider within 4 cm of the bounds, besides the prop's own, counts as
                    // support, so props resting against neighbours are not reported.
                    bool haloed = Physics.OverlapBox(b.center, b.extents + Vector3.one * .04f).Length > (r.GetComponent<Collider>() ? 1 : 0);
                    if (!floor && !haloed) floating.Add($"{Path(r.transform, root)} @ {b.center:F1}");
                }
                if (!r.GetComponent<Collider>() && !r.GetComponentInChildren<Collider>() && !IsPassable(r.gameObject))
                {
                    if (InFurniture(r.transform, root)) continue;
                    if (InsideAny(b, volumes)) continue;
                    // This band is narrower than Apply's filters: only props taller than 0.3 m
                    // whose bottom is below 2 m are reported.
                    if (b.size.y <= .3f || b.min.y >= 2) continue;
                    passThrough++;
                    walkThrough.Add($"{Path(r.transform, root)} @ {b.center:F1}");
                }
            }
            var sb = new System.Text.StringBuilder($"[Audit] solid-by-default added {added} colliders; still walk-through (visible, unblocked): {passThrough}; floating: {floating.Count}\n");
            foreach (var f in floating) sb.AppendLine("  floating: " + f);
            foreach (var w in walkThrough) sb.AppendLine("  walk-through: " + w);
            Debug.Log(sb.ToString());
        }

        static string Path(Transform t, Transform root)
        {
            var s = new System.Collections.Generic.List<string>();
            // The path is built from just below root down to t, so "Shop/Shelf/Pot" excludes the
            // root's own name.
            for (var c = t; c && c != root; c = c.parent) s.Insert(0, c.name);
            return string.Join("/", s);
        }
    }
}
