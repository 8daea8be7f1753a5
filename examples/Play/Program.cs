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

// Every frame advances by this same time step instead of wall-clock time, so one command script
// always replays the same way.
const float Step = 1f / 30f;
Console.OutputEncoding = System.Text.Encoding.UTF8;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
EngineHost.Start();
// The device is added before the first frame is stepped, so the game already sees a touchscreen on
// that frame.
if (args.Contains("-touchscreen")) InputSystem.AddDevice<Touchscreen>();
EngineHost.Frame(Step);

string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // A blank line or a line starting with # is skipped before anything runs, so it prints no
    // screen line.
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    try
    {
        // A screen line is printed after every command, whether it ran, was unknown, or was bad.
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
    // The seconds are rounded to whole frames, with at least one frame: 0.1 s gives 3 frames, and
    // 0 gives 1.
    int n = Math.Max(1, (int)MathF.Round(seconds / Step));
    for (int i = 0; i < n; i++) { each?.Invoke(); EngineHost.Frame(Step); }
}

// All buttons go down together, the frames run, and all are released together. The release only
// takes effect on the next frame that runs.
static void Hold(ButtonControl[] buttons, float seconds)
{
    foreach (var b in buttons) InputState.Change(b, 1f);
    Frames(seconds);
    foreach (var b in buttons) InputState.Change(b, 0f);
}

// A name like "leftShift+w" gives both keys, so they can be held together.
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
            // The delta is written again before each frame, so "mouse 10 0 1" moves 10 pixels on
            // each of 30 frames, not 10 in total.
            Frames(w.Length > 3 ? F(w[3]) : Step, () => InputState.Change(mouse.delta, d));
            return true;
        case "pad":
            var controls = w[1].Split('+').Select(pad.GetChildControl).ToArray();
            var sticks = controls.OfType<Vector2Control>().ToArray();
            // A stick uses w[2] and w[3] for its x and y, so the seconds move from index 2 to
            // index 4; "pad leftStick 0 1 2" holds the stick up for 2 s.
            int at = sticks.Length > 0 ? 4 : 2;
            foreach (var stick in sticks) InputState.Change(stick, new Vector2(F(w[2]), F(w[3])));
            Hold(controls.OfType<ButtonControl>().ToArray(), w.Length > at ? F(w[at]) : Step);
            foreach (var stick in sticks) InputState.Change(stick, Vector2.zero);
            return true;
        case "touch":
            var ts = Touchscreen.current ?? throw new ArgumentException("no touchscreen: start with -touchscreen");
            // one finger a part, parts split by " + ": X Y [X2 Y2], the first with the seconds
            var parts = string.Join(' ', w.Skip(1)).Split(" + ").Select(p => p.Split(' ')).ToArray();
            var touches = ts.touches.Take(parts.Length).ToArray();
            var from = parts.Select(p => new Vector2(F(p[0]), F(p[1]))).ToArray();
            var to = parts.Select((p, f) => p.Length > 3 ? new Vector2(F(p[2]), F(p[3])) : from[f]).ToArray();
            var last = from.ToArray();
            // The seconds come after the end point if the first part has one: "touch 100 100 300
            // 100 0.5 + 500 400" reads 0.5 from index 4 of the first part.
            float secs = F(parts[0][parts[0].Length > 3 ? 4 : 2]);
            int n = Math.Max(1, (int)MathF.Round(secs / Step)), i = 0;
            for (int f = 0; f < touches.Length; f++)
            {
                // Fingers get ids 1, 2, … in part order.
                InputState.Change(touches[f].touchId, f + 1);
                InputState.Change(touches[f].press, 1f);
            }
            Frames(secs, () =>
            {
                // k runs evenly from 0 to 1 across the frames; with 30 frames it is 0, 1/29, …, 1.
                // A single frame jumps straight to the end point.
                float k = n > 1 ? (float)i++ / (n - 1) : 1f;
                for (int f = 0; f < touches.Length; f++)
                {
                    var p = Vector2.Lerp(from[f], to[f], k);
                    InputState.Change(touches[f].position, p);
                    // last starts at the start points, so the first frame reports a delta of zero.
                    InputState.Change(touches[f].delta, p - last[f]);
                    last[f] = p;
                }
            });
            foreach (var touch in touches) InputState.Change(touch.press, 0f);
            // One more frame runs so the game sees the fingers lift.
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
