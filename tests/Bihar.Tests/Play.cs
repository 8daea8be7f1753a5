/*
 * Runs the whole game in-process for one test: the constructor captures console output, starts
 * EngineHost, can add a touchscreen and can load another scene. Frames then advances the engine in
 * steps of 1/30 s, and input is applied by setting control states directly between frames. Hold,
 * Press, HoldUntil and WalkTo all follow the same order: set the controls, run frames, release
 * them. Dispose ends the host and restores the console. Because one host, the input devices and
 * Console.Out are shared, the assembly's CollectionBehavior turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bihar;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bihar.Tests
{
    /// Plays the game as its start joins it: the stand-in's host starts it, the start builds the level,
    /// input goes in through the stand-in's devices and frames advance by 1/30 s.
    public sealed class Play : IDisposable
    {
        public const float Step = 1f / 30f;
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;

        public Play(string level = "Phulera", bool touchscreen = false)
        {
            // The console is redirected before the host starts, so the startup log ("[Village]
            // houses placed" and the like) lands in Log.
            Console.SetOut(log);
            EngineHost.Start();
            if (touchscreen) InputSystem.AddDevice<Touchscreen>();
            // The host's own start builds Phulera, so a scene is loaded only for any other level.
            if (level != "Phulera") SceneManager.LoadScene(level);
            // 0.2 s is 6 frames, so that the start has run before the test does anything.
            Frames(0.2f);
        }

        public void Dispose()
        {
            // The host is ended before the console is restored, so any output from shutdown still
            // goes to this test's log.
            EngineHost.End();
            Console.SetOut(console);
        }

        public string Log => log.ToString();
        public PlayerController Player => UnityEngine.Object.FindFirstObjectByType<PlayerController>();
        public Vector3 At => Player.transform.position;
        public string Prompt => Hud.Get().CurrentPrompt;
        public IEnumerable<string> Texts => UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None)
            .Where(t => t.isActiveAndEnabled && t.text.Length > 0).Select(t => t.text);
        public bool Shows(string text) => Texts.Any(t => t.Contains(text));

        public void Frames(float seconds, Action each = null)
        {
            // The frame count is seconds / Step, rounded, and never less than 1: 1 s gives 30
            // frames, 0.1 s gives 3, and 0 s gives 1.
            for (int i = 0, n = Math.Max(1, (int)MathF.Round(seconds / Step)); i < n; i++)
            {
                // The callback runs before each frame, so any input it sets is seen by that frame.
                each?.Invoke();
                EngineHost.Frame(Step);
            }
        }

        public static ButtonControl Key(string name) => Keyboard.current.GetChildControl<ButtonControl>(name);

        /// <summary>
        /// Key names are joined with "+", so "w+leftShift" holds both keys together.
        /// </summary>
        public void Hold(string keys, float seconds) => Hold(keys.Split('+').Select(Key).ToArray(), seconds);
        public void Hold(ButtonControl[] buttons, float seconds)
        {
            foreach (var b in buttons) InputState.Change(b, 1f);
            Frames(seconds);
            foreach (var b in buttons) InputState.Change(b, 0f);
        }
        public void Press(string keys) => Hold(keys, Step);

        /// Holds the keys until the condition holds or the time runs out.
        public void HoldUntil(string keys, Func<bool> done, float seconds)
        {
            var buttons = keys.Split('+').Select(Key).ToArray();
            foreach (var b in buttons) InputState.Change(b, 1f);
            // The condition is checked before every frame, so if it already holds, no frames run.
            for (float t = 0; t < seconds && !done(); t += Step) EngineHost.Frame(Step);
            foreach (var b in buttons) InputState.Change(b, 0f);
        }

        /// Stands him somewhere, as -spawn does, and lets him settle.
        public void Stand(float x, float z, float yaw, float y = 0.1f)
        {
            Player.Warp(new Vector3(x, y, z), yaw);
            // The camera is turned to his yaw, so forward input walks him the way he faces.
            UnityEngine.Object.FindFirstObjectByType<FollowCamera>().yaw = yaw;
            // 0.3 s is 9 frames, time for him to settle from y = 0.1 onto the ground.
            Frames(0.3f);
        }

        /// Holds w until he is near the point (or the time runs out).
        public void WalkTo(float x, float z, float seconds = 6f)
        {
            var w = Key("w");
            // He stops once he is within 0.4 m of the point in the ground plane, or when the time
            // runs out.
            for (float t = 0; t < seconds && Vector2.Distance(new Vector2(At.x, At.z), new Vector2(x, z)) > 0.4f; t += Step)
            {
                var d = new Vector3(x, 0, z) - At;
                // Each frame the camera is aimed at the point: atan2(dx, dz) gives 0 degrees
                // toward +z and 90 toward +x, so a point due east gives yaw 90.
                UnityEngine.Object.FindFirstObjectByType<FollowCamera>().yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
                InputState.Change(w, 1f);
                EngineHost.Frame(Step);
            }
            InputState.Change(w, 0f);
            Frames(0.2f);
        }
    }
}
