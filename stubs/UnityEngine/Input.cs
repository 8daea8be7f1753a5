// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// A named control; devices are controls too, whose children are found by name or path ("touch0/press").
    public abstract class InputControl
    {
        public string name { get; internal set; }
        internal string alias;
        internal List<InputControl> children;

        /// The child at the path (names compared ignoring case), or null.
        public InputControl TryGetChildControl(string path)
        {
            var control = this;
            foreach (var part in path.Split('/'))
            {
                var found = control.children?.Find(c =>
                    string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(c.alias, part, StringComparison.OrdinalIgnoreCase));
                if (found == null) return null;
                control = found;
            }
            return control;
        }
        public InputControl GetChildControl(string path) =>
            TryGetChildControl(path) ?? throw new ArgumentException($"Cannot find input control '{path}'", nameof(path));
        public TControl GetChildControl<TControl>(string path) where TControl : InputControl =>
            GetChildControl(path) as TControl ?? throw new ArgumentException($"Control '{path}' is not a {typeof(TControl).Name}", nameof(path));

        internal T Add<T>(T control, string name, string alias = null) where T : InputControl
        {
            control.name = name;
            control.alias = alias;
            (children ??= new List<InputControl>()).Add(control);
            return control;
        }

        internal virtual void BeginFrame() { if (children != null) foreach (var c in children) c.BeginFrame(); }
        internal virtual void EndFrame() { if (children != null) foreach (var c in children) c.EndFrame(); }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue value;
        public TValue ReadValue() => Read();
        internal virtual TValue Read() => value;
        internal virtual void Set(TValue v) => value = v;
    }

    public class InputDevice : InputControl { }

    /// <summary>
    /// Only these keys exist in this stub, and its Key values are their order in this list. Unity's
    /// Key enum has many more keys (for example Backquote and Quote), and its members carry
    /// different numbers, so a key index or cast value from this enum does not match Unity's.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Escape, Backspace,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        LeftArrow, RightArrow, UpArrow, DownArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// Its keys are named as in the Input System: "w", "space", "leftShift", "upArrow", "f5", "1" (also "digit1").
    public class Keyboard : InputDevice
    {
        public static Keyboard current => InputSystem.keyboard;
        readonly KeyControl[] keys;

        public Keyboard()
        {
            var all = (Key[])Enum.GetValues(typeof(Key));
            keys = new KeyControl[all.Length];
            foreach (var k in all)
            {
                if (k == Key.None) continue;
                string s = k.ToString();
                bool digit = s.StartsWith("Digit");
                keys[(int)k] = Add(new KeyControl(), digit ? s.Substring(5) : char.ToLowerInvariant(s[0]) + s.Substring(1),
                                   digit ? "digit" + s.Substring(5) : null);
            }
            altKey = Add(new EitherButton(leftAltKey, rightAltKey), "alt");
            ctrlKey = Add(new EitherButton(leftCtrlKey, rightCtrlKey), "ctrl");
        }

        public KeyControl this[Key key] => keys[(int)key];

        public KeyControl wKey => keys[(int)Key.W];
        public KeyControl aKey => keys[(int)Key.A];
        public KeyControl sKey => keys[(int)Key.S];
        public KeyControl dKey => keys[(int)Key.D];
        public KeyControl cKey => keys[(int)Key.C];
        public KeyControl eKey => keys[(int)Key.E];
        public KeyControl fKey => keys[(int)Key.F];
        public KeyControl mKey => keys[(int)Key.M];
        public KeyControl upArrowKey => keys[(int)Key.UpArrow];
        public KeyControl downArrowKey => keys[(int)Key.DownArrow];
        public KeyControl leftArrowKey => keys[(int)Key.LeftArrow];
        public KeyControl rightArrowKey => keys[(int)Key.RightArrow];
        public KeyControl leftShiftKey => keys[(int)Key.LeftShift];
        public KeyControl rightShiftKey => keys[(int)Key.RightShift];
        public KeyControl leftAltKey => keys[(int)Key.LeftAlt];
        public KeyControl rightAltKey => keys[(int)Key.RightAlt];
        public KeyControl leftCtrlKey => keys[(int)Key.LeftCtrl];
        public KeyControl rightCtrlKey => keys[(int)Key.RightCtrl];
        public KeyControl leftMetaKey => keys[(int)Key.LeftMeta];
        public KeyControl rightMetaKey => keys[(int)Key.RightMeta];
        public KeyControl spaceKey => keys[(int)Key.Space];
        public KeyControl enterKey => keys[(int)Key.Enter];
        public KeyControl escapeKey => keys[(int)Key.Escape];
        public KeyControl f5Key => keys[(int)Key.F5];
        public KeyControl f6Key => keys[(int)Key.F6];
        public KeyControl f11Key => keys[(int)Key.F11];
        /// Either alt key; either ctrl key.
        public ButtonControl altKey { get; }
        public ButtonControl ctrlKey { get; }

        /// Pressed while either of its two keys is.
        sealed class EitherButton : ButtonControl
        {
            readonly ButtonControl a, b;
            internal EitherButton(ButtonControl a, ButtonControl b) { this.a = a; this.b = b; }
            internal override float Read() => Math.Max(a.ReadValue(), b.ReadValue());
        }
    }

    /// <summary>
    /// This stub's Mouse has only the left button, position, delta and scroll. Unity's Mouse also
    /// has rightButton, middleButton and further controls, so reading any of those, directly or by
    /// path through GetChildControl, fails here.
    /// </summary>
    public class Mouse : InputDevice
    {
        public static Mouse current => InputSystem.mouse;
        public ButtonControl leftButton { get; }
        public Vector2Control position { get; }
        /// Movement and scroll of this frame; back to zero after each frame.
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }

        public Mouse()
        {
            leftButton = Add(new ButtonControl(), "leftButton");
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control { perFrame = true }, "delta");
            scroll = Add(new Vector2Control { perFrame = true }, "scroll");
        }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => InputSystem.gamepad;
        public Vector2Control leftStick { get; }
        public Vector2Control rightStick { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl leftStickButton { get; }
        /// Pressed from 0.5 up.
        public ButtonControl rightTrigger { get; }

        public Gamepad()
        {
            leftStick = Add(new Vector2Control(), "leftStick");
            rightStick = Add(new Vector2Control(), "rightStick");
            buttonSouth = Add(new ButtonControl(), "buttonSouth");
            buttonWest = Add(new ButtonControl(), "buttonWest");
            leftStickButton = Add(new ButtonControl(), "leftStickPress", "leftStickButton");
            rightTrigger = Add(new ButtonControl(), "rightTrigger");
        }
    }

    /// Absent (current is null) until InputSystem.AddDevice<Touchscreen>(). Ten touches, "touch0".."touch9".
    public class Touchscreen : InputDevice
    {
        public static Touchscreen current => InputSystem.touchscreen;
        public ReadOnlyArray<TouchControl> touches { get; }

        public Touchscreen()
        {
            var t = new TouchControl[10];
            for (int i = 0; i < t.Length; i++) t[i] = Add(new TouchControl(), "touch" + i);
            touches = new ReadOnlyArray<TouchControl>(t);
        }
    }

    /// The devices; the engine's frame loop calls BeginFrame before the scripts' Update and EndFrame after LateUpdate.
    public static class InputSystem
    {
        internal static Keyboard keyboard;
        internal static Mouse mouse;
        internal static Gamepad gamepad;
        internal static Touchscreen touchscreen;

        static InputSystem() => Reset();

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var d = new TDevice();
            switch (d)
            {
                case Keyboard k: keyboard = k; break;
                case Mouse m: mouse = m; break;
                case Gamepad g: gamepad = g; break;
                case Touchscreen t: touchscreen = t; break;
            }
            return d;
        }

        static IEnumerable<InputDevice> Devices() => new InputDevice[] { keyboard, mouse, gamepad, touchscreen };

        /// Works out each button's wasPressedThisFrame / wasReleasedThisFrame.
        internal static void BeginFrame() { foreach (var d in Devices()) d?.BeginFrame(); }

        /// Per-frame deltas (mouse delta and scroll, touch deltas) go back to zero.
        internal static void EndFrame() { foreach (var d in Devices()) d?.EndFrame(); }

        /// Fresh keyboard, mouse and gamepad with nothing pressed; no touchscreen.
        internal static void Reset()
        {
            keyboard = new Keyboard();
            mouse = new Mouse();
            // Reset always makes a keyboard, mouse and gamepad, and AddDevice only replaces them,
            // so Keyboard.current, Mouse.current and Gamepad.current are never null in this stub.
            // In Unity, Gamepad.current is null when no gamepad is connected.
            gamepad = new Gamepad();
            touchscreen = null;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// Pressed at a value of 0.5 or more. A press and release between two frames still counts as a press.
    public class ButtonControl : InputControl<float>
    {
        bool wasDown, downSince;
        public bool isPressed => Read() >= 0.5f;
        /// <summary>
        /// This stub has no wasReleasedThisFrame, although Unity's ButtonControl has one, and
        /// BeginFrame works out only the press.
        /// </summary>
        public bool wasPressedThisFrame { get; private set; }

        internal override void Set(float v)
        {
            bool before = isPressed;
            value = v;
            if (!before && isPressed) downSince = true;
        }

        internal override void BeginFrame()
        {
            bool now = isPressed;
            wasPressedThisFrame = downSince || (now && !wasDown);
            downSince = false;
            wasDown = now;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    /// <summary>
    /// This stub's Vector2Control has no children. Unity's has x and y axis controls, so a path
    /// such as "position/x" finds nothing here.
    /// </summary>
    public class Vector2Control : InputControl<Vector2>
    {
        internal bool perFrame;
        internal override void EndFrame() { if (perFrame) value = Vector2.zero; }
    }

    public class IntegerControl : InputControl<int> { }

    /// One finger: press, position, delta (back to zero after each frame) and its id.
    public class TouchControl : InputControl
    {
        public ButtonControl press { get; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public IntegerControl touchId { get; }

        public TouchControl()
        {
            press = Add(new ButtonControl(), "press");
            position = Add(new Vector2Control(), "position");
            delta = Add(new Vector2Control { perFrame = true }, "delta");
            touchId = Add(new IntegerControl(), "touchId");
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        /// Sets a control's value, as the host does between frames.
        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct => control.Set(value);
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array; }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
