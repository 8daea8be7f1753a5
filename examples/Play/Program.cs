// The host's part: starts the game in the engine stand-in and plays it from typed commands, one a line,
// at a fixed 1/30 s a frame so a run repeats. Every flag but -touchscreen is left to the game.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

const float Step = 1f / 30f;
Console.OutputEncoding = System.Text.Encoding.UTF8;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
EngineHost.Start();
if (args.Contains("-touchscreen")) InputSystem.AddDevice<Touchscreen>();
EngineHost.Frame(Step);

string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    try
    {
        if (!Run(w)) Console.WriteLine($"unknown command: {line}");
    }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
    {
        Console.WriteLine($"bad command: {line} ({e.Message})");
    }
    Console.WriteLine(ScreenInWords());
}
EngineHost.End();

static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

static void Frames(float seconds, Action each = null)
{
    int n = Math.Max(1, (int)MathF.Round(seconds / Step));
    for (int i = 0; i < n; i++) { each?.Invoke(); EngineHost.Frame(Step); }
}

static void Hold(ButtonControl[] buttons, float seconds)
{
    foreach (var b in buttons) InputState.Change(b, 1f);
    Frames(seconds);
    foreach (var b in buttons) InputState.Change(b, 0f);
}

static ButtonControl[] Keys(string names) => names.Split('+').Select(n => Keyboard.current.GetChildControl<ButtonControl>(n)).ToArray();

static bool Run(string[] w)
{
    var mouse = Mouse.current;
    var pad = Gamepad.current;
    switch (w[0])
    {
        case "wait": Frames(F(w[1])); return true;
        case "hold": Hold(Keys(w[1]), F(w[2])); return true;
        case "press": Hold(Keys(w[1]), Step); return true;
        case "click": Hold(new[] { mouse.leftButton }, Step); return true;
        case "scroll": InputState.Change(mouse.scroll, new Vector2(0, F(w[1]))); Frames(Step); return true;
        case "mouse":
            var d = new Vector2(F(w[1]), F(w[2]));
            Frames(w.Length > 3 ? F(w[3]) : Step, () => InputState.Change(mouse.delta, d));
            return true;
        case "pad":
            var control = pad.GetChildControl(w[1]);
            if (control is Vector2Control stick)
            {
                InputState.Change(stick, new Vector2(F(w[2]), F(w[3])));
                Frames(w.Length > 4 ? F(w[4]) : Step);
                InputState.Change(stick, Vector2.zero);
            }
            else Hold(new[] { (ButtonControl)control }, w.Length > 2 ? F(w[2]) : Step);
            return true;
        case "touch":
            var ts = Touchscreen.current ?? throw new ArgumentException("no touchscreen: start with -touchscreen");
            var touch = ts.touches[0];
            var from = new Vector2(F(w[1]), F(w[2]));
            var to = w.Length > 4 ? new Vector2(F(w[3]), F(w[4])) : from;
            float secs = F(w[w.Length > 4 ? 5 : 3]);
            int n = Math.Max(1, (int)MathF.Round(secs / Step)), i = 0;
            InputState.Change(touch.touchId, 1);
            InputState.Change(touch.press, 1f);
            var last = from;
            Frames(secs, () =>
            {
                var p = Vector2.Lerp(from, to, n > 1 ? (float)i++ / (n - 1) : 1f);
                InputState.Change(touch.position, p);
                InputState.Change(touch.delta, p - last);
                last = p;
            });
            InputState.Change(touch.press, 0f);
            Frames(Step);
            return true;
    }
    return false;
}

/// The screen in words: where the player stands, then every UI text that shows something.
static string ScreenInWords()
{
    var player = GameObject.Find("Player");
    var where = player ? $"player ({player.transform.position.x:F2}, {player.transform.position.y:F2}, {player.transform.position.z:F2}) yaw {player.transform.eulerAngles.y:F0}" : "no player";
    var texts = UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None)
        .Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)).Select(t => t.text);
    return string.Join(" | ", new[] { $"t={Time.time:F2} {where}" }.Concat(texts));
}
