/*
 * Drives the player in the loaded village through Play, with keyboard, gamepad and mouse state set
 * directly, and checks where he ends up. Stand puts him at a known point with the camera facing
 * the same way, so forward input moves him along that heading. Yaw 90 faces +x (east) and yaw 0
 * faces +z. The tests cover walking against running and sneaking, stepping onto a plinth, jumps
 * and vaults, fall damage that costs money, poses read from a private field, and the follow
 * camera's orbit, zoom and pull-in.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Bihar.Tests
{
    /// Walking, running, sneaking, jumping, vaulting, falling, poses and the camera.
    public class MoveTests
    {
        [Fact]
        public void WalkRunAndSneakMoveHimRelativeToTheCameraOnTheGround()
        {
            using var play = new Play();
            play.Stand(50, 0, 90);                        // on the highway, looking east
            play.Hold("upArrow", 1f);
            // Facing east, every metre of walking shows up as x beyond 50; the later run and sneak
            // checks are set against this measured distance.
            float walked = play.At.x - 50;
            Assert.InRange(walked, 1.0f, 1.7f);
            Assert.Equal(0f, play.At.z, 1);
            Assert.InRange(play.At.y, -0.05f, 0.05f);

            play.Stand(50, 0, 90);
            play.Hold("w+leftShift", 1f);
            Assert.True(play.At.x - 50 > 5 * walked);    // running is far faster

            play.Stand(50, 0, 90);
            // The single-frame "c" press switches to sneaking before w is held.
            play.Press("c");
            play.Hold("w", 1f);
            Assert.InRange(play.At.x - 50, 0.5f, walked - 0.1f);

            play.Stand(50, 0, 90);
            play.Hold("d", 1f);                           // right of the camera: south
            Assert.True(play.At.z < -1f);
        }

        [Fact]
        public void HeStepsUpThePlinthAndIsStoppedByTheBench()
        {
            using var play = new Play();
            // Yaw 0 faces +z, so 3 s of walking carries him north toward the bus stop.
            play.Stand(28.5f, 5.5f, 0);                   // south of the bus stop, facing it
            play.Hold("w", 3f);
            // A y of 0.3 means he stepped up onto the plinth instead of being blocked by it.
            Assert.Equal(0.3f, play.At.y, 1);            // up on the plinth
            Assert.InRange(play.At.z, 7.5f, 8.35f);      // held off by the bench in front of the back wall
        }

        [Fact]
        public void SpaceJumpsAndHeLandsAgain()
        {
            using var play = new Play();
            play.Stand(50, 0, 90);
            play.Press("space");
            // At 1/30 s per frame, 0.2 s is 6 frames after the jump.
            play.Frames(0.2f);
            Assert.True(play.At.y > 0.4f);
            play.Frames(1f);
            Assert.InRange(play.At.y, -0.05f, 0.05f);
        }

        [Fact]
        public void TheGamepadStickMovesHimAndTheSouthButtonJumps()
        {
            using var play = new Play();
            play.Stand(50, 0, 90);
            var pad = Gamepad.current;
            // A stick y of 1 is straight ahead, so the stick moves him east, the way the camera
            // faces.
            InputState.Change(pad.leftStick, new Vector2(0, 1));
            play.Frames(1f);
            InputState.Change(pad.leftStick, Vector2.zero);
            Assert.InRange(play.At.x, 51f, 52f);
            play.Stand(50, 0, 90);
            InputState.Change(pad.leftStick, new Vector2(0, 1));
            play.Hold(new[] { pad.rightTrigger }, 1f);       // the trigger runs
            InputState.Change(pad.leftStick, Vector2.zero);
            Assert.True(play.At.x > 55f);
            // The south button is held for a single frame, then 0.2 s passes before the height is
            // checked.
            play.Hold(new[] { pad.buttonSouth }, Play.Step);
            play.Frames(0.2f);
            Assert.True(play.At.y > 0.4f);
        }

        [Theory]
        [InlineData(false, 7.1f, 99f)]
        [InlineData(true, -99f, 6.6f)]                    // where there is no drop he only jumps, and the milestone stops him
        public void JumpingAtTheMilestoneVaultsHimOverIt(bool noDrop, float beyond, float short_)
        {
            using var play = new Play();
            if (noDrop)
            {
                // The bank's box covers y 0 to 0.9 and z 6.9 to 8.9, so the ground beyond the
                // milestone is raised; he must then stop at z 6.6 or less.
                var bank = new GameObject("Bank");
                bank.transform.position = new Vector3(90, 0.45f, 7.9f);
                bank.AddComponent<BoxCollider>().size = new Vector3(3, 0.9f, 2);
            }
            play.Stand(90, 5.4f, 0);                      // the milestone at (90, 6.8) by the highway
            var w = Play.Key("w");
            // He walks for 0.4 s before jumping, holds w for 1 s after it, then settles for 0.5 s
            // before z is read.
            InputState.Change(w, 1f);
            play.Frames(0.4f);
            play.Press("space");
            play.Frames(1f);
            InputState.Change(w, 0f);
            play.Frames(0.5f);
            Assert.InRange(play.At.z, beyond, short_);
        }

        [Theory]
        [InlineData(6f, 50, "Ouch! Pair mud gaya.", 40)]
        [InlineData(10f, 50, "Dhadaam! ", 20)]
        [InlineData(10f, 5, "Dhadaam! ", 0)]             // never below nothing
        public void AHardLandingHurtsAndCosts(float height, int money, string toast, int left)
        {
            using var play = new Play();
            // The money starts at 50, so spending 50 - money leaves exactly money.
            GameState.Spend(50 - money);
            // Warp puts him at the given height above the highway, and 2 s is time for him to fall
            // and land.
            play.Player.Warp(new Vector3(60, height, 0), 90);
            play.Frames(2f);
            Assert.Contains(play.Texts, t => t.StartsWith(toast));
            Assert.Equal(left, GameState.Money);
        }

        [Fact]
        public void NumberKeysStrikeAPoseThatMovingEnds()
        {
            using var play = new Play();
            play.Stand(50, 0, 90);
            // The pose is read from the controller's private "action" field by reflection, since
            // the test has no public member to read it from.
            var action = typeof(PlayerController).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance);
            play.Press("digit3");
            play.Frames(1f);
            Assert.Equal(3, action.GetValue(play.Player));
            play.Hold("w", 0.5f);
            Assert.Equal(0, action.GetValue(play.Player));
            play.Press("digit7");                          // a one-shot
            Assert.Equal(7, action.GetValue(play.Player));
            play.Frames(0.7f);
            Assert.Equal(0, action.GetValue(play.Player));

            // with no rig, the limbs swing while he walks
            var arm = play.Player.leftLimbs[0];
            float swing = 0;
            // Holding for 0 s still runs one frame, because Frames always runs at least one; w is
            // then held for the swing measurement.
            play.Hold(new[] { Play.Key("w") }, 0f);
            InputState.Change(Play.Key("w"), 1f);
            // The callback runs before every frame and keeps the largest angle between the arm's
            // local rotation and its rest rotation over 1 s of walking.
            play.Frames(1f, () => swing = Mathf.Max(swing, Quaternion.Angle(arm.localRotation, Quaternion.identity)));
            InputState.Change(Play.Key("w"), 0f);
            Assert.True(swing > 10f);
        }

        [Fact]
        public void TheCameraOrbitsBehindAndTurnsWithTheMouseAndStick()
        {
            using var play = new Play();
            play.Stand(50, 0, 90);
            var cam = Object.FindFirstObjectByType<FollowCamera>();
            var behind = play.Player.transform.position - cam.transform.position;
            // Player minus camera has x above 2, so the camera is more than 2 m west of him,
            // behind him as he faces east.
            Assert.True(behind.x > 2f);                    // behind him, looking east
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            play.Press("escape");
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            float yaw = cam.yaw;
            // The delta is set before each of the 3 frames, but with the cursor free the yaw must
            // not change.
            play.Frames(0.1f, () => InputState.Change(Mouse.current.delta, new Vector2(50, 0)));
            Assert.Equal(yaw, cam.yaw, 1);                 // a free cursor leaves the camera alone
            play.Hold(new[] { Mouse.current.leftButton }, Play.Step);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            play.Frames(0.1f, () => InputState.Change(Mouse.current.delta, new Vector2(50, 0)));
            // With the cursor locked, 3 frames of 50 units each turn the yaw by 150 times
            // mouseSensitivity.
            Assert.Equal(yaw + 3 * 50 * cam.mouseSensitivity, cam.yaw, 1);

            // A huge scroll in one frame shows that the distance is clamped at maxDistance.
            InputState.Change(Mouse.current.scroll, new Vector2(0, -100000));
            play.Frames(Play.Step);
            Assert.Equal(cam.maxDistance, cam.distance);   // zoom stops at its limit

            yaw = cam.yaw;
            InputState.Change(Gamepad.current.rightStick, new Vector2(1, 0));
            play.Frames(0.5f);
            InputState.Change(Gamepad.current.rightStick, Vector2.zero);
            // Full right stick for 0.5 s (15 frames) should turn by half of padSensitivity,
            // checked to whole degrees.
            Assert.Equal(yaw + 0.5f * cam.padSensitivity, cam.yaw, 0);
        }

        [Fact]
        public void AWallBetweenPullsTheCameraIn()
        {
            using var play = new Play();
            play.Stand(-34.1f, 133f, 90);                  // his back to the panchayat office's wall
            var cam = Object.FindFirstObjectByType<FollowCamera>();
            play.Frames(0.5f);
            // The focus is the point at camera height above his feet; a blocking wall must bring
            // the camera more than 1 m nearer than its set distance.
            var focus = play.Player.transform.position + Vector3.up * cam.height;
            Assert.True(Vector3.Distance(cam.transform.position, focus) < cam.distance - 1f);
        }
    }
}
