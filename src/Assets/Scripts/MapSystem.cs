/*
 * Draws a rotating minimap in the top-right corner and a full-world map that can be toggled open.
 * Both are fed by orthographic cameras that render into textures shown on a screen-space canvas.
 * Start finds the player and camera rig, measures the world, creates both cameras disabled so they
 * draw only when Render is called, builds the UI and hooks pipeline callbacks that turn fog off
 * around the map cameras. LateUpdate handles the toggle, follows the player with the minimap
 * camera, and places marker blips and big-map pins by projecting world positions through each
 * camera's viewport. MeshKit supplies cached box and primitive meshes plus helpers that spawn
 * parts, and Npc rescales its model to a target height and turns toward a customer while talking.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace Bihar
{
    /// <summary>
    /// LateUpdate relies on Start having created the cameras and UI; while player is missing,
    /// LateUpdate returns at once, so the toggle keys do nothing.
    /// </summary>
    public class MapSystem : MonoBehaviour
    {
        /// <summary>
        /// Either can be set in the inspector; Start only looks them up when they are left empty.
        /// </summary>
        public Transform player, cameraRig;
        /// <summary>
        /// Half the vertical span, in world units, that the minimap shows; LateUpdate reapplies it
        /// each frame, so changes take effect live.
        /// </summary>
        public float miniRadius = 45f;

        Camera mini, big;
        RenderTexture miniRT, bigRT;
        RectTransform miniFrame, miniArrow, bigPanel, bigArrow, blipLayer, labelLayer;
        Font font;
        bool open;
        Bounds world;
        /// <summary>
        /// One diamond per marker, created the first time LateUpdate sees the marker and reused
        /// after that.
        /// </summary>
        readonly Dictionary<MapMarker, (RectTransform rt, Image img)> blips = new();
        readonly Dictionary<MapMarker, RectTransform> bigLabels = new();

        /// <summary>
        /// Sizes are canvas units at the 1920x1080 reference resolution, not texture pixels; the
        /// textures are 512 and 1400 square.
        /// </summary>
        const int MiniPx = 260;
        const int BigPx = 860;

        void Start()
        {
            if (!player)
            {
                var p = FindFirstObjectByType<PlayerController>();
                if (p) player = p.transform;
            }
            if (!cameraRig && Camera.main) cameraRig = Camera.main.transform;
            font = Font.CreateDynamicFontFromOSFont(new[] { "Helvetica Neue", "Arial" }, 22);

            // This must run after the player lookup, because WorldBounds starts from the player's
            // position, and before the big camera is sized from it.
            world = WorldBounds();
            mini = MakeCamera("MinimapCamera", miniRT = new RenderTexture(512, 512, 16));
            big = MakeCamera("BigMapCamera", bigRT = new RenderTexture(1400, 1400, 24));
            // An orthographic size is half the vertical span, so the larger half extent lets the
            // square texture cover both axes, plus a 4% margin: extents of 300 by 200 give size
            // 312, a 624-unit view.
            big.orthographicSize = Mathf.Max(world.extents.x, world.extents.z) * 1.04f;
            // Sits 60 units above the highest bound looking straight down; with the 400 far plane,
            // geometry down to 340 below the top of the bounds is drawn.
            big.transform.SetPositionAndRotation(new Vector3(world.center.x, world.max.y + 60f, world.center.z),
                                                  Quaternion.Euler(90f, 0f, 0f));
            // Disabled cameras do not render on their own; Toggle and LateUpdate call Render by
            // hand.
            big.enabled = false;
            mini.enabled = false;

            BuildUI();
            // The map must always show the whole world at full brightness: in fog
            // every sample is a mix of the scene and the fog colour.
            RenderPipelineManager.beginCameraRendering += NoFogForMaps;
            RenderPipelineManager.endCameraRendering += RestoreFog;
            // Launching with -openmap opens the big map one second after start.
            if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-openmap") >= 0)
                Invoke(nameof(Toggle), 1f);
        }

        void OnDestroy()
        {
            RenderPipelineManager.beginCameraRendering -= NoFogForMaps;
            RenderPipelineManager.endCameraRendering -= RestoreFog;
            Destroy(miniRT);
            Destroy(bigRT);
        }

        void NoFogForMaps(ScriptableRenderContext ctx, Camera cam)
        {
            // Begin and end bracket each camera, so the saved value is restored before any other
            // camera draws with fog.
            if (cam == mini || cam == big) { fogWas = RenderSettings.fog; RenderSettings.fog = false; }
        }
        void RestoreFog(ScriptableRenderContext ctx, Camera cam) { if (cam == mini || cam == big) RenderSettings.fog = fogWas; }
        bool fogWas;

        Bounds WorldBounds()
        {
            // Seeding with a 50-unit cube around the player, or the origin, keeps the bounds
            // non-empty even when nothing else is found.
            var b = new Bounds(player ? player.position : Vector3.zero, Vector3.one * 50f);
            foreach (var r in FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None))
            {
                Vector3 s = r.bounds.size;
                if (s.x > 250f || s.z > 250f) continue;                  // fields, bunds, roads
                string n = r.gameObject.name;
                if (n == "Field" || n == "Bund") continue;
                b.Encapsulate(r.bounds);
            }
            // Markers are added so every one of them falls inside the big map.
            foreach (MapMarker m in MapMarker.All) b.Encapsulate(m.transform.position);
            // The 30-unit margin is horizontal only; height does not affect the top-down framing.
            b.Expand(new Vector3(30f, 0f, 30f));
            return b;
        }

        Camera MakeCamera(string name, RenderTexture rt)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            var c = go.AddComponent<Camera>();
            c.orthographic = true;
            // Only a starting value: Start overrides the big camera's size and LateUpdate resets
            // the mini one every frame.
            c.orthographicSize = miniRadius;
            c.targetTexture = rt;
            c.nearClipPlane = 1f;
            c.farClipPlane = 400f;
            // The solid colour shows wherever no geometry is drawn.
            c.clearFlags = CameraClearFlags.SolidColor;
            c.backgroundColor = new Color(0.55f, 0.65f, 0.45f);
            c.cullingMask = ~((1 << 2) | (1 << 5) | (1 << PropSet.BlockerLayer));   // everything except Ignore Raycast, UI and the blockers
            var d = go.AddComponent<UniversalAdditionalCameraData>();
            d.renderShadows = false;
            d.renderPostProcessing = false;
            d.antialiasing = AntialiasingMode.None;
            return c;
        }

        /// <summary>
        /// Later siblings draw on top, so the order of creation decides layering: the view, then
        /// the blips, then the arrow.
        /// </summary>
        void BuildUI()
        {
            var canvas = new GameObject("MapUI").AddComponent<Canvas>();
            canvas.transform.SetParent(transform, false);
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 20;
            var scaler = canvas.gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            // ---- minimap (top right) ----
            miniFrame = Box(canvas.transform, "Minimap", new Vector2(1f, 1f), new Vector2(-30f, -30f),
                            new Vector2(MiniPx + 10, MiniPx + 10), new Color(0, 0, 0, 0.75f));
            // A 5-unit inset inside the 270-unit frame leaves a 260-unit view with a dark border.
            var view = new GameObject("View").AddComponent<RawImage>();
            view.transform.SetParent(miniFrame, false);
            view.texture = miniRT;
            Fill(view.rectTransform, 5f);
            // RectMask2D clips the blips and the arrow to the view rectangle.
            view.gameObject.AddComponent<RectMask2D>();

            blipLayer = new GameObject("Blips").AddComponent<RectTransform>();
            blipLayer.SetParent(view.transform, false);
            Fill(blipLayer, 0f);

            miniArrow = Arrow(view.transform, 22f, new Color(1f, 0.85f, 0.1f));
            Label(miniFrame, "N", new Vector2(0.5f, 1f), new Vector2(0f, -2f), 20, FontStyle.Bold, Color.white);
            Label(miniFrame, "M  map", new Vector2(0.5f, 0f), new Vector2(0f, -24f), 17, FontStyle.Normal, new Color(1, 1, 1, 0.85f));

            // ---- big map (middle of screen) ----
            bigPanel = Box(canvas.transform, "BigMap", new Vector2(0.5f, 0.5f), Vector2.zero,
                           new Vector2(BigPx + 16, BigPx + 70), new Color(0.05f, 0.05f, 0.05f, 0.88f));
            bigPanel.pivot = new Vector2(0.5f, 0.5f);
            bigPanel.anchoredPosition = Vector2.zero;

            var bigView = new GameObject("View").AddComponent<RawImage>();
            bigView.transform.SetParent(bigPanel, false);
            bigView.texture = bigRT;
            var vr = bigView.rectTransform;
            // The view is anchored to the bottom centre, 8 units up. The panel is 930 tall, so 930
            // - 860 - 8 leaves 62 units above it for the title.
            vr.anchorMin = vr.anchorMax = new Vector2(0.5f, 0f);
            vr.pivot = new Vector2(0.5f, 0f);
            vr.anchoredPosition = new Vector2(0f, 8f);
            vr.sizeDelta = new Vector2(BigPx, BigPx);

            labelLayer = new GameObject("Labels").AddComponent<RectTransform>();
            // Because it fills the view, this layer's parent rect is the view, whose width
            // LateUpdate reads as bigSize.
            labelLayer.SetParent(vr, false);
            Fill(labelLayer, 0f);

            bigArrow = Arrow(vr, 28f, new Color(1f, 0.85f, 0.1f));

            Label(bigPanel, SceneManager.GetActiveScene().name == "Phulera" ? "VILLAGE MAP" : "TOWN MAP",
                  new Vector2(0.5f, 1f), new Vector2(0f, -34f), 30, FontStyle.Bold, Color.white);
            Label(bigPanel, "M / Esc to close", new Vector2(1f, 1f), new Vector2(-90f, -34f), 18, FontStyle.Normal,
                  new Color(1, 1, 1, 0.7f));
            // Hidden until Toggle opens it.
            bigPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// The anchor doubles as the pivot, so pos is an offset from that corner: anchor (1,1) with
        /// pos (-30,-30) puts the box's top-right corner 30 units in from the screen's.
        /// </summary>
        RectTransform Box(Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size, Color c)
        {
            var img = new GameObject(name).AddComponent<Image>();
            img.transform.SetParent(parent, false);
            img.color = c;
            var rt = img.rectTransform;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        /// <summary>
        /// Stretches to the parent with the same inset on all four sides.
        /// </summary>
        static void Fill(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.one * inset;
            rt.offsetMax = -Vector2.one * inset;
        }

        /// <summary>
        /// A 300x40 box with overflow on both axes keeps longer text from being clipped, and the
        /// outline keeps it readable over the map.
        /// </summary>
        Text Label(Transform parent, string text, Vector2 anchor, Vector2 pos, int size, FontStyle style, Color c)
        {
            var t = new GameObject("Label").AddComponent<Text>();
            t.transform.SetParent(parent, false);
            t.font = font;
            t.text = text;
            t.fontSize = size;
            t.fontStyle = style;
            t.color = c;
            t.alignment = TextAnchor.MiddleCenter;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            var rt = t.rectTransform;
            rt.anchorMin = rt.anchorMax = anchor;
            rt.anchoredPosition = pos;
            rt.sizeDelta = new Vector2(300, 40);
            var o = t.gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0, 0, 0, 0.9f);
            o.effectDistance = new Vector2(1.5f, -1.5f);
            return t;
        }

        // A small arrow: a dot with two wings over a dark shadow.
        RectTransform Arrow(Transform parent, float size, Color c)
        {
            // Each wing pivots at its top, which sits 0.62 of the size above centre; a ±35° turn
            // swings the lower ends outward, so the chevron points up, along +y.
            var box = new GameObject("Arrow").AddComponent<RectTransform>();
            box.SetParent(parent, false);
            box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
            box.sizeDelta = Vector2.one * size;
            var dot = Box(box, "Dot", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.one * size * 0.42f, c);
            dot.pivot = new Vector2(0.5f, 0.5f);
            dot.anchoredPosition = Vector2.zero;
            foreach (float a in new[] { 35f, -35f })
            {
                var w = Box(box, "Wing", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(size * 0.22f, size * 0.95f), c);
                w.pivot = new Vector2(0.5f, 1f);
                w.anchoredPosition = new Vector2(0f, size * 0.62f);
                w.localRotation = Quaternion.Euler(0, 0, a);
            }
            var halo = Box(box, "Shadow", new Vector2(0.5f, 0.5f), Vector2.zero,
                           Vector2.one * size * 0.62f, new Color(0, 0, 0, 0.5f));
            halo.pivot = new Vector2(0.5f, 0.5f);
            halo.anchoredPosition = Vector2.zero;
            // Moved to first sibling so the shadow draws beneath the dot and wings.
            halo.SetAsFirstSibling();
            return box;
        }

        /// <summary>
        /// The big camera is static and disabled, so it renders once on opening; the texture is not
        /// refreshed while the map stays open.
        /// </summary>
        public void Toggle()
        {
            open = !open;
            bigPanel.gameObject.SetActive(open);
            if (open) big.Render();
        }

        void LateUpdate()
        {
            if (!player) return;
            var kb = Keyboard.current;
            // && binds tighter than ||, so TouchInput.Map toggles even without a keyboard, while
            // Esc only toggles when the map is open, so it can only close it.
            if (kb != null && ((kb.mKey.wasPressedThisFrame) || (open && kb.escapeKey.wasPressedThisFrame)) || TouchInput.Map)
                Toggle();

            // Without a rig the minimap stays north-up.
            float camYaw = cameraRig ? cameraRig.eulerAngles.y : 0f;

            // ---- minimap camera: above the player, rotated with the camera ----
            mini.transform.SetPositionAndRotation(
                new Vector3(player.position.x, player.position.y + 60f, player.position.z),
                Quaternion.Euler(90f, camYaw, 0f));
            mini.orthographicSize = miniRadius;
            // The camera moves every frame but draws every third frame, so blips, projected
            // through the current transform, can lead the image by up to two frames.
            if (Time.frameCount % 3 == 0) mini.Render();
            // UI z rotation is counter-clockwise, so the arrow points up when the player faces the
            // camera's heading; a player turned 30° right of it gives -30, a clockwise tilt.
            miniArrow.localRotation = Quaternion.Euler(0, 0, camYaw - player.eulerAngles.y);

            // ---- position the blips on the minimap ----
            float half = (blipLayer.parent as RectTransform).rect.width / 2f;
            foreach (MapMarker m in MapMarker.All)
            {
                if (!blips.TryGetValue(m, out var pair))
                {
                    var rt = Box(blipLayer, "Blip", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.one * 12f, m.color);
                    rt.pivot = new Vector2(0.5f, 0.5f);
                    rt.localRotation = Quaternion.Euler(0, 0, 45f);
                    pair = (rt, rt.GetComponent<Image>());
                    blips[m] = pair;
                }
                Vector3 vp = mini.WorldToViewportPoint(m.transform.position);
                // Viewport 0..1 becomes -1..1 around the view centre.
                Vector2 p = new Vector2(vp.x - 0.5f, vp.y - 0.5f) * 2f;            // -1..1
                bool inside = Mathf.Abs(p.x) <= 1f && Mathf.Abs(p.y) <= 1f;
                // Dividing by the largest component puts the point on the square's edge in the
                // same direction: (3, 1.5) becomes (1, 0.5).
                if (!inside) p /= Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.y));      // clamp to the rim
                pair.rt.anchoredPosition = p * (half - 8f);
                // Blips pinned to the rim are drawn smaller.
                pair.rt.sizeDelta = Vector2.one * (inside ? 12f : 9f);
            }

            // ---- big map: the camera is static, only the arrow and the pins move ----
            if (open)
            {
                float bigSize = (labelLayer.parent as RectTransform).rect.width;
                Vector2 ToBig(Vector3 wp)
                {
                    Vector3 vp = big.WorldToViewportPoint(wp);
                    // The offset is from the view centre, which is where the pins' centre anchor
                    // sits: viewport (0.75, 0.5) with bigSize 860 gives (215, 0).
                    return new Vector2((vp.x - 0.5f) * bigSize, (vp.y - 0.5f) * bigSize);
                }

                bigArrow.anchoredPosition = ToBig(player.position);
                // The big map is fixed north-up, so only the player's own yaw turns the arrow.
                bigArrow.localRotation = Quaternion.Euler(0, 0, -player.eulerAngles.y);

                foreach (MapMarker m in MapMarker.All)
                {
                    if (!bigLabels.TryGetValue(m, out RectTransform pin))
                    {
                        pin = Box(labelLayer, "Pin", new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.one * 14f, m.color);
                        pin.pivot = new Vector2(0.5f, 0.5f);
                        pin.localRotation = Quaternion.Euler(0, 0, 45f);
                        // The name stays horizontal: it is a child of the pin (so it follows it)
                        // but static about rotation and rides above the dot rather than inside it.
                        var name = Label(pin.parent, m.label, new Vector2(0.5f, 0.5f), Vector2.zero, 19, FontStyle.Bold, Color.white);
                        name.rectTransform.SetParent(pin, true);
                        // The -45° cancels the pin's 45° diamond tilt, and rotating the 22-unit
                        // offset by the same angle makes it point straight up on screen.
                        name.rectTransform.localRotation = Quaternion.Euler(0, 0, -45f);
                        name.rectTransform.anchoredPosition = new Vector2(0, 0);
                        name.rectTransform.localPosition = Quaternion.Euler(0, 0, -45f) * new Vector3(0f, 22f, 0f);
                        bigLabels[m] = pin;
                    }
                    // Pins are created and moved only while the map is open.
                    pin.anchoredPosition = ToBig(m.transform.position);
                }
            }
        }
    }

    // Small shared mesh builders so the village and the town read as hand-built
    // rather than a sky of Unity cubes.
    public static class MeshKit
    {
        /// <summary>
        /// Keyed by size rounded to centimetres, so boxes of nearly equal size share one mesh.
        /// </summary>
        static readonly Dictionary<Vector3, Mesh> boxCache = new();
        static Mesh cylinder, sphere;

        public static Mesh Box(Vector3 size)
        {
            // For example 2.004 rounds to 2.00 and 2.006 to 2.01.
            var key = new Vector3(Mathf.Round(size.x * 100) / 100f, Mathf.Round(size.y * 100) / 100f, Mathf.Round(size.z * 100) / 100f);
            if (boxCache.TryGetValue(key, out Mesh m)) return m;

            Vector3 h = key * 0.5f;
            var v = new List<Vector3>(); var n = new List<Vector3>(); var uv = new List<Vector2>(); var t = new List<int>();
            // Builds one quad centred at normal times h, spanned by the half-axes u and w; su and
            // sw are the face's width and height, so UVs run one unit per metre.
            void Face(Vector3 normal, Vector3 u, Vector3 w, float su, float sw)
            {
                int i = v.Count;
                Vector3 c = Vector3.Scale(normal, h), du = Vector3.Scale(u, h), dw = Vector3.Scale(w, h);
                v.Add(c - du - dw); v.Add(c + du - dw); v.Add(c + du + dw); v.Add(c - du + dw);
                for (int k = 0; k < 4; k++) n.Add(normal);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(su, 0)); uv.Add(new Vector2(su, sw)); uv.Add(new Vector2(0, sw));
                t.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
            }
            Face(Vector3.forward, Vector3.left, Vector3.up, key.x, key.y);
            Face(Vector3.back, Vector3.right, Vector3.up, key.x, key.y);
            Face(Vector3.right, Vector3.forward, Vector3.up, key.z, key.y);
            Face(Vector3.left, Vector3.back, Vector3.up, key.z, key.y);
            Face(Vector3.up, Vector3.right, Vector3.forward, key.x, key.z);
            Face(Vector3.down, Vector3.right, Vector3.back, key.x, key.z);

            // The key in the name lets cached meshes be told apart when inspected.
            m = new Mesh { name = $"box {key}" };
            m.SetVertices(v); m.SetNormals(n); m.SetUVs(0, uv); m.SetTriangles(t, 0);
            // Tangents are needed for normal-mapped materials.
            m.RecalculateTangents(); m.RecalculateBounds();
            boxCache[key] = m;
            return m;
        }

        public static Mesh Cylinder()
        {
            // Unity's null check also treats a destroyed mesh as missing, so it is fetched again.
            if (cylinder) return cylinder;
            var go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            cylinder = go.GetComponent<MeshFilter>().sharedMesh;
            // The temporary object goes at once; the shared mesh is a built-in asset and is kept.
            Object.DestroyImmediate(go);
            return cylinder;
        }

        public static Mesh Sphere()
        {
            if (sphere) return sphere;
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere = go.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(go);
            return sphere;
        }

        /// <summary>
        /// A BoxCollider added beside a MeshFilter sizes itself to the mesh bounds; shadows toggles
        /// casting only.
        /// </summary>
        public static GameObject Part(Transform parent, string name, Mesh mesh, Material mat,
                                      Vector3 pos, Vector3 scale, bool collide = false, bool shadows = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = shadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            if (collide) go.AddComponent<BoxCollider>();
            return go;
        }

        // A box mesh at the exact size, so its UVs tile in metres.
        public static GameObject Block(Transform parent, string name, Vector3 size, Vector3 center,
                                       Material mat, bool collide = false, bool shadows = true)
        {
            return Part(parent, name, Box(size), mat, center, Vector3.one, collide, shadows);
        }

        // A round post from a to b with correct lean. The mesh is Unity's cylinder
        // whose top and bottom sit at y=+-1; this scales and rotates it between
        // the two points.
        public static GameObject Strut(Transform parent, string name, Vector3 a, Vector3 b, float r, Material mat)
        {
            // The cylinder is 2 units tall with radius 0.5, so points 4 apart give a y scale of 2,
            // and r scales by 2 to a diameter.
            float len = Vector3.Distance(a, b);
            var go = Part(parent, name, Cylinder(), mat, (a + b) / 2f, new Vector3(r * 2f, len * 0.5f, r * 2f), false, true);
            // Turns the cylinder's up axis to lie along a-to-b.
            go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, b - a);
            return go;
        }

        public static GameObject Cyl(Transform parent, string name, float r, float h, Vector3 basePos,
                                     Material mat, bool collide = false)
        {
            // The centre is raised by half the height, so basePos is the bottom of the cylinder.
            var go = Part(parent, name, Cylinder(), mat, basePos + Vector3.up * h * 0.5f,
                          new Vector3(r * 2f, h * 0.5f, r * 2f), false, true);
            if (collide) go.AddComponent<CapsuleCollider>();
            return go;
        }
    }

    // A villager: stands, turns to face a customer while talking, and scales
    // his model until the body height comes right.
    public class Npc : MonoBehaviour
    {
        public float targetHeight = 1.65f;             // body height in metres after scaling
        public Animator animator;
        public string[] lines;
        static readonly int TalkId = Animator.StringToHash("Talk");
        /// <summary>
        /// The facing from Start, returned to when talking ends.
        /// </summary>
        Quaternion rest;
        Transform lookAt;
        /// <summary>
        /// A Time.time deadline; talking lasts until it passes.
        /// </summary>
        float talkUntil;

        /// <summary>
        /// Waits two frames before reading the head bone's position.
        /// </summary>
        System.Collections.IEnumerator Start()
        {
            rest = transform.rotation;
            if (!animator) animator = GetComponentInChildren<Animator>();
            yield return null;            // let the rig settle first
            yield return null;
            // Only humanoid rigs expose a head bone; other models keep their scale.
            Transform head = animator && animator.isHuman ? animator.GetBoneTransform(HumanBodyBones.Head) : null;
            if (head)
            {
                float height = head.position.y - transform.position.y;   // feet to the head bone
                // The skull allowance scales with the model so it stays in proportion.
                height += 0.11f * animator.transform.lossyScale.y;       // heel to top of skull
                // A measured 1.5 m with target 1.65 multiplies the scale by 1.1.
                animator.transform.localScale *= targetHeight / height;
            }
        }

        /// <summary>
        /// Calling again restarts the timer and shows a new random line; Random.Range with ints
        /// excludes the upper bound, so every index can come up.
        /// </summary>
        public void Serve(Transform customer, float seconds = 3f)
        {
            lookAt = customer;
            talkUntil = Time.time + seconds;
            if (lines != null && lines.Length > 0)
                Hud.Get().Toast(lines[Random.Range(0, lines.Length)], seconds);
        }

        void Update()
        {
            // Talking is derived from the deadline each frame, so nothing has to switch it off.
            bool talking = Time.time < talkUntil;
            if (animator) animator.SetBool(TalkId, talking);
            Quaternion want = rest;
            if (talking && lookAt)
            {
                Vector3 to = lookAt.position - transform.position; to.y = 0f;
                // A target within 0.1 m horizontally is ignored, since LookRotation needs a clear
                // direction.
                if (to.sqrMagnitude > 0.01f) want = Quaternion.LookRotation(to);
            }
            // 1 - e^(-5·dt) makes the smoothing independent of frame rate: at 60 fps about 8% of
            // the gap closes per frame, and about 99% within one second.
            transform.rotation = Quaternion.Slerp(transform.rotation, want, 1f - Mathf.Exp(-Time.deltaTime * 5f));
        }
    }
}
