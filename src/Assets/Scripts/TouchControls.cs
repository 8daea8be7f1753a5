using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bihar
{
    /// What the on-screen controls ask for, read by the player, the camera, the HUD and the map.
    public static class TouchInput
    {
        public static bool Active { get; internal set; }      /// the controls are up
        public static Vector2 Move { get; internal set; }     /// the stick, -1..1 on each axis
        public static Vector2 Look { get; internal set; }     /// this frame's drag on the look area, in pixels
        public static bool Run { get; internal set; }         /// while held
        public static bool Jump { get; internal set; }        /// the frame its button is pressed
        public static bool Sneak { get; internal set; }
        public static bool Use { get; internal set; }
        public static bool Map { get; internal set; }
    }

    /// On-screen controls for a touchscreen: a move stick bottom left, buttons bottom right and
    /// under the minimap, and a look area over the rest. Each touch keeps the part it came down on,
    /// so a thumb on the stick and another dragging to look work together. Placed by anchors, and
    /// touches are hit-tested against the same fractions of the screen.
    public class TouchControls : MonoBehaviour
    {
        static readonly Rect StickArea = Rect.MinMaxRect(0.02f, 0.04f, 0.22f, 0.40f);
        static readonly (string name, Rect area)[] Buttons =
        {
            ("Jump", Rect.MinMaxRect(0.88f, 0.06f, 0.97f, 0.20f)),
            ("Run", Rect.MinMaxRect(0.77f, 0.06f, 0.86f, 0.20f)),
            ("Sneak", Rect.MinMaxRect(0.77f, 0.23f, 0.86f, 0.37f)),
            ("Use", Rect.MinMaxRect(0.88f, 0.23f, 0.97f, 0.37f)),
            ("Map", Rect.MinMaxRect(0.88f, 0.62f, 0.97f, 0.72f)),
        };
        const int Stick = -1, Look = -2;

        readonly Dictionary<int, (int part, Vector2 last)> touches = new Dictionary<int, (int, Vector2)>();
        RectTransform knob;

        public static bool Wanted => Touchscreen.current != null || Application.isMobilePlatform;

        public static void AttachTo(Canvas canvas)
        {
            if (!Wanted) return;
            var go = new GameObject("TouchControls");
            go.transform.SetParent(canvas.transform, false);
            var controls = go.AddComponent<TouchControls>();
            var stick = Panel(go.transform, "Stick", StickArea, new Color(1, 1, 1, 0.15f));
            controls.knob = Panel(stick, "Knob", Rect.MinMaxRect(0.35f, 0.35f, 0.65f, 0.65f), new Color(1, 1, 1, 0.4f));
            foreach (var (name, area) in Buttons)
            {
                var button = Panel(go.transform, name, area, new Color(0, 0, 0, 0.35f));
                var label = new GameObject("Label").AddComponent<Text>();
                label.transform.SetParent(button, false);
                label.text = name;
                label.fontSize = 30;
                label.alignment = TextAnchor.MiddleCenter;
                label.color = Color.white;
                Fill(label.rectTransform, Rect.MinMaxRect(0, 0, 1, 1));
            }
        }

        static RectTransform Panel(Transform parent, string name, Rect area, Color color)
        {
            var img = new GameObject(name).AddComponent<Image>();
            img.transform.SetParent(parent, false);
            img.color = color;
            Fill(img.rectTransform, area);
            return img.rectTransform;
        }

        static void Fill(RectTransform rt, Rect area)
        {
            rt.anchorMin = new Vector2(area.xMin, area.yMin);
            rt.anchorMax = new Vector2(area.xMax, area.yMax);
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        void OnEnable() => TouchInput.Active = true;

        void OnDisable()
        {
            TouchInput.Active = false;
            TouchInput.Move = TouchInput.Look = Vector2.zero;
            TouchInput.Run = TouchInput.Jump = TouchInput.Sneak = TouchInput.Use = TouchInput.Map = false;
        }

        void Update()
        {
            bool jump = false, sneak = false, use = false, map = false, run = false;
            Vector2 move = Vector2.zero, look = Vector2.zero;
            var screen = new Vector2(Mathf.Max(Screen.width, 1), Mathf.Max(Screen.height, 1));
            var ts = Touchscreen.current;
            var down = new HashSet<int>();
            if (ts != null)
                foreach (var touch in ts.touches)
                {
                    if (!touch.press.isPressed) continue;
                    int id = touch.touchId.ReadValue();
                    var pos = touch.position.ReadValue();
                    down.Add(id);
                    if (!touches.TryGetValue(id, out var held))
                    {
                        // a new touch: the part under it is its part until it lifts
                        var at = new Vector2(pos.x / screen.x, pos.y / screen.y);
                        held = (StickArea.Contains(at) ? Stick : Look, pos);
                        for (int b = 0; b < Buttons.Length; b++)
                            if (Buttons[b].area.Contains(at)) held.part = b;
                        jump |= held.part == 0; sneak |= held.part == 2; use |= held.part == 3; map |= held.part == 4;
                    }
                    if (held.part == Stick)
                    {
                        var c = StickArea.center;
                        var half = new Vector2(StickArea.width * screen.x, StickArea.height * screen.y) / 2f;
                        move = new Vector2((pos.x - c.x * screen.x) / half.x, (pos.y - c.y * screen.y) / half.y);
                        if (move.sqrMagnitude > 1f) move = move.normalized;
                    }
                    else if (held.part == Look) look += pos - held.last;
                    run |= held.part == 1;
                    touches[id] = (held.part, pos);
                }
            foreach (var id in new List<int>(touches.Keys)) if (!down.Contains(id)) touches.Remove(id);

            TouchInput.Move = move; TouchInput.Look = look; TouchInput.Run = run;
            TouchInput.Jump = jump; TouchInput.Sneak = sneak; TouchInput.Use = use; TouchInput.Map = map;
            if (knob) knob.anchoredPosition = move * 60f;
        }
    }
}
