/*
 * Plays with a touchscreen added, as on a phone, and drives the on-screen controls by moving touch
 * state frame by frame. Touch presses one finger slot, moves it from one point to another over the
 * given time, then lifts it. The button positions are fractions of a 1920 × 1080 screen. The tests
 * check that the stick walks him, the buttons jump, sneak, use and open the map, dragging turns
 * the camera, and without a touchscreen no controls show.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Bihar.Tests
{
    /// The on-screen controls, with a touchscreen as a phone has.
    public class TouchTests
    {
        /// One finger down at a screen point, moved to another over the time, then lifted.
        static void Touch(Play play, int finger, Vector2 from, Vector2 to, float seconds)
        {
            var touch = Touchscreen.current.touches[finger];
            // Each finger slot is given the id finger + 1, so fingers 0, 1 and 2 count as separate
            // touches.
            InputState.Change(touch.touchId, finger + 1);
            InputState.Change(touch.press, 1f);
            float t = 0;
            // t is stepped before the division, so the last frame puts the finger exactly on the
            // end point.
            play.Frames(seconds, () => InputState.Change(touch.position, Vector2.Lerp(from, to, (t += Play.Step) / seconds)));
            InputState.Change(touch.press, 0f);
            // One frame after lifting lets the release be seen before the next touch.
            play.Frames(Play.Step);
        }

        static readonly Vector2 StickCentre = new Vector2(0.12f * 1920, 0.22f * 1080);
        static readonly Vector2 JumpButton = new Vector2(0.925f * 1920, 0.13f * 1080);
        static readonly Vector2 SneakButton = new Vector2(0.815f * 1920, 0.30f * 1080);
        static readonly Vector2 UseButton = new Vector2(0.925f * 1920, 0.30f * 1080);
        static readonly Vector2 MapButton = new Vector2(0.925f * 1920, 0.67f * 1080);

        [Fact]
        public void TheStickWalksTheLookAreaTurnsAndTheButtonsUseAndOpenTheMap()
        {
            using var play = new Play(touchscreen: true);
            Assert.True(TouchInput.Active);
            Assert.Contains("Jump", play.Texts);
            Assert.NotEqual(CursorLockMode.Locked, Cursor.lockState);

            play.Stand(50, 0, 90);
            // 150 px above the stick's centre pushes the stick straight up, which is forward.
            var up = StickCentre + new Vector2(0, 150);
            Touch(play, 0, up, up, 1f);
            float walked = play.At.x - 50;
            Assert.True(walked > 0.8f);
            Touch(play, 1, JumpButton, JumpButton, 0.2f);
            Assert.True(play.At.y > 0.4f);
            play.Stand(50, 0, 90);
            // Touching Sneak once switches to sneaking, so the next 1 s on the stick must cover
            // less than the first walk.
            Touch(play, 2, SneakButton, SneakButton, 0.1f);
            Touch(play, 0, up, up, 1f);
            Assert.InRange(play.At.x - 50, 0.3f, walked - 0.1f);

            var cam = Object.FindFirstObjectByType<FollowCamera>();
            float yaw = cam.yaw;
            // A 108 px drag across the middle of the screen over 0.5 s turns the camera.
            Touch(play, 1, new Vector2(960, 540), new Vector2(1068, 540), 0.5f);
            Assert.InRange(cam.yaw, yaw + 15f, yaw + 18.1f);   // 108 px across a 1080 px screen is 18 degrees

            var seat = GameObject.Find("BusStopBench").transform;
            var at = seat.position + seat.forward * 1.2f;
            // He is stood 1.2 m in front of the bench, turned to face it, so its prompt shows.
            play.Stand(at.x, at.z, seat.eulerAngles.y + 180, at.y + 0.1f);
            Assert.Equal("Sit at the bus stop", GameObject.Find("Prompt").GetComponent<UnityEngine.UI.Text>().text);   // no "[E]"
            Touch(play, 0, UseButton, UseButton, 0.1f);
            // Three seconds lets the use that the Use button started go on, so he is busy.
            play.Frames(3f);
            Assert.True(play.Player.Busy);

            Touch(play, 2, MapButton, MapButton, 0.1f);
            Assert.Contains("VILLAGE MAP", play.Texts);
        }

        [Fact]
        public void WithoutATouchscreenNoControlsShow()
        {
            using var play = new Play();
            Assert.False(TouchInput.Active);
            Assert.Null(GameObject.Find("TouchControls"));
            Assert.DoesNotContain("Jump", play.Texts);
        }
    }
}
