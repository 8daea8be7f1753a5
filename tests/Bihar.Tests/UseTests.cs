/*
 * Drives the village through the Play harness to check each usable thing. Each test opens its own
 * Play in a using block and places him at a computed spot. It reads the on-screen prompt and
 * texts, gives key or pad input, and lets frames run. Then it checks money, the player's busy
 * state, his position and scene objects. Before places him relative to a named object, turning him
 * according to whether it is a seat. Wall drops a bare box collider on a chosen layer so that
 * reach and line of sight can be blocked.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Bihar.Tests
{
    /// The usable things: the prompt, sitting, buying, knocking, the hand pump and the tanki's ladder.
    public class UseTests
    {
        /// Stands him before the named thing, facing it: a seat faces the way its sitter does,
        /// a standing spot the way its user does.
        static Transform Before(Play play, string name, float away = 1f)
        {
            var it = GameObject.Find(name).transform;
            // An actionId of 4 is read as a seat; every other usable thing is treated as a
            // standing spot.
            bool seat = it.GetComponent<Interactable>().actionId == 4;
            // A seat puts him in front along its forward, anything else behind it. With away 1 and
            // forward (0,0,1) from (10,0,5), a seat gives (10,0,6) and a standing spot (10,0,4).
            var at = it.position + it.forward * (seat ? away : -away);
            // A seat's yaw is turned 180 so he looks back at it, and he is set 0.1 above the
            // spot's height.
            play.Stand(at.x, at.z, it.eulerAngles.y + (seat ? 180 : 0), at.y + 0.1f);
            return it;
        }

        /// <summary>
        /// A box with a collider and no renderer, on layer 0 unless a layer is given.
        /// </summary>
        static GameObject Wall(Vector3 center, Vector3 size, int layer = 0)
        {
            var w = new GameObject("TestWall") { layer = layer };
            w.transform.position = center;
            w.AddComponent<BoxCollider>().size = size;
            return w;
        }

        [Fact]
        public void ThePromptNamesWhatIsInFrontAndNothingThroughAWall()
        {
            using var play = new Play();
            var cart = Before(play, "ChaiCart");
            Assert.Equal("[E]  Buy chai  —  ₹10", play.Prompt);
            Assert.Contains("[E]  Buy chai  —  ₹10", play.Texts);

            // The same spot turned about shows no prompt, so being near is not enough and the
            // thing must be ahead.
            play.Stand(play.At.x, play.At.z, cart.eulerAngles.y + 180);     // his back to it
            Assert.Equal("", play.Prompt);

            // The chair ahead wins the prompt over the cart, though the cart is nearer.
            play.Stand(13.3f, 167.92f, 329);                // a chair straight ahead, the cart nearer his side
            Assert.Equal("[E]  Sit", play.Prompt);

            Before(play, "ChaiCart", 1.2f);
            // Halfway between him and the cart, one unit up, 3 wide and 0.2 thick, turned with the
            // cart so it lies across his line of sight.
            Wall(Vector3.Lerp(play.At, cart.position, 0.5f) + Vector3.up, new Vector3(3, 3, 0.2f)).transform.rotation = cart.rotation;
            // A few frames let the new collider count before the prompt is read again.
            play.Frames(0.1f);
            Assert.Equal("", play.Prompt);
        }

        [Fact]
        public void HeWalksToTheBenchSitsAndMovingStandsHimUp()
        {
            using var play = new Play();
            var seat = Before(play, "BusStopBench", 1.2f);
            Assert.Equal("[E]  Sit at the bus stop", play.Prompt);
            // E starts the walk to the seat; three seconds cover the walk and sitting down.
            play.Press("e");
            play.Frames(3f);
            Assert.True(play.Player.Busy);
            Assert.Equal("Move to get up", play.Prompt);
            // Seated means within 0.1 of the bench's own position.
            Assert.True(Vector3.Distance(play.At, seat.position) < 0.1f);

            var cam = Object.FindFirstObjectByType<FollowCamera>();
            float yaw = cam.yaw;
            // Full right stick for half a second should add half the pad sensitivity to the yaw;
            // with a sensitivity of 100 that is 50 degrees, checked to whole degrees.
            InputState.Change(Gamepad.current.rightStick, new Vector2(1, 0));
            play.Frames(0.5f);
            InputState.Change(Gamepad.current.rightStick, Vector2.zero);
            Assert.Equal(yaw + 0.5f * cam.padSensitivity, cam.yaw, 0);    // seated, the stick's look is not pulled back
            // Walking input ends the sitting.
            play.Hold("w", 1f);
            Assert.False(play.Player.Busy);
            Assert.Equal(0.3f, play.At.y, 1);              // back on the plinth
        }

        [Fact]
        public void ASeatWalledInOnEverySideCannotBeReached()
        {
            using var play = new Play();
            var seat = Before(play, "BusStopBench", 1.35f);
            // The spot 0.55 in front of the seat, which the four walls box in.
            var entry = seat.position + seat.forward * 0.55f;
            // Four walls 1.8 high sit 0.45 from the entry on world x and z, two long on x and two
            // long on z. They are on the blocker layer so they count as blocking. He stands 1.35
            // out, which is 0.8 from the entry, outside the box.
            foreach (var (dx, dz, sx, sz) in new[] { (0f, 0.45f, 1f, 0.1f), (0f, -0.45f, 1f, 0.1f), (0.45f, 0f, 0.1f, 1f), (-0.45f, 0f, 0.1f, 1f) })
                Wall(entry + new Vector3(dx, 0.9f, dz), new Vector3(sx, 1.8f, sz), PropSet.BlockerLayer);
            play.Frames(0.1f);
            play.Press("e");
            play.Frames(0.5f);
            Assert.False(play.Player.Busy);
            Assert.Contains("Wahan se nahi pahunch sakte. Ghoom ke jaao.", play.Texts);
        }

        [Fact]
        public void BuyingChaiCostsTenRupeesAndTheChaiwalaTurnsToTalk()
        {
            using var play = new Play();
            Before(play, "ChaiCart");
            var chaiwala = GameObject.Find("Chaiwala").transform;
            // The angle between the chaiwala's facing and the flat direction to the player.
            float Off() => Vector3.Angle(chaiwala.forward, Vector3.ProjectOnPlane(play.At - chaiwala.position, Vector3.up));
            float before = Off();
            play.Press("e");
            // The ten rupees come off at the press, with no frames run, and leave ₹40 of the ₹50
            // start.
            Assert.Equal(40, GameState.Money);
            Assert.Contains("₹ 40", play.Texts);
            Assert.Contains("−₹10", play.Texts);
            Assert.NotNull(GameObject.Find("One shot audio"));   // the coin chime
            Assert.Contains(play.Texts, t => t.StartsWith("Chaiwala: "));
            play.Frames(1f);
            // He must start more than 3 degrees off and end within 1.
            Assert.True(Off() < 1f && before > 3f, $"{before} -> {Off()}");    // he turned to face him
            play.Frames(6f);
            Assert.Contains("Garam chai! Mood fresh.", play.Texts);
        }

        [Fact]
        public void WithTooLittleMoneyNothingIsBought()
        {
            using var play = new Play();
            // Leaves ₹5 of the ₹50 start.
            GameState.Spend(45);
            Before(play, "GumtiCounter");
            // The pad's west button does the use that E does; the counter's sale takes the last
            // ₹5.
            play.Hold(new[] { Gamepad.current.buttonWest }, Play.Step);
            Assert.Equal(0, GameState.Money);
            Assert.Contains(play.Texts, t => t.StartsWith("Dukandar: "));
            Before(play, "ChaiCart");
            // With ₹0 the chai is refused and he is left free.
            play.Press("e");
            Assert.Equal(0, GameState.Money);
            Assert.Contains("Paise kam hain! Need ₹10", play.Texts);
            Assert.False(play.Player.Busy);
        }

        [Fact]
        public void KnockingAtPradhanJisGateGetsAnAnswer()
        {
            using var play = new Play();
            var gate = GameObject.Find("PradhanGate").transform;
            // Behind the gate by 0.8, looking the way the gate faces.
            var at = gate.position - gate.forward * 0.8f;
            play.Stand(at.x, at.z, gate.eulerAngles.y);
            Assert.Equal("[E]  Knock (Pradhan ji ka ghar)", play.Prompt);
            play.Press("e");
            // The answer comes later than 2 seconds and within 3.5.
            play.Frames(2f);
            Assert.DoesNotContain("Andar se awaaz: \"Kaun hai?\"", play.Texts);
            play.Frames(1.5f);
            Assert.Contains("Andar se awaaz: \"Kaun hai?\"", play.Texts);
        }

        [Fact]
        public void TheHandPumpPumpsThenHeDrinks()
        {
            using var play = new Play();
            Before(play, "HandPumpUse");
            Assert.Equal("[E]  Use hand pump", play.Prompt);
            // The pump nearest him, since the scene can hold more than one.
            var pump = Object.FindObjectsByType<HandPumpStation>(FindObjectsSortMode.None)
                .OrderBy(p => Vector3.Distance(p.transform.position, play.At)).First();
            bool ran = false, heard = false;
            float swing = 0;
            var rest = pump.handlePivot.localRotation;
            var last = rest;
            play.Press("e");
            play.Frames(12f, () =>
            {
                // A turn of more than 3 degrees since the last frame marks a stroke; water must
                // show during a stroke, not merely at some moment.
                bool pumping = Quaternion.Angle(last, pump.handlePivot.localRotation) > 3f;   // the handle on a stroke
                last = pump.handlePivot.localRotation;
                ran |= pumping && pump.water.activeSelf;
                heard |= pump.waterSound.isPlaying;
                // The widest swing from rest over the whole use, which must pass 20 degrees.
                swing = Mathf.Max(swing, Quaternion.Angle(rest, pump.handlePivot.localRotation));
            });
            Assert.True(ran && heard && swing > 20f);
            Assert.Contains("Thanda paani. Aah!", play.Texts);
            // Once he drinks, the water is off again.
            Assert.False(pump.water.activeSelf);
        }

        [Fact]
        public void UpThePaaniTankisStairsAndLadderToTheLidAndDownAgain()
        {
            using var play = new Play();
            // The stairs go in turns: north up the first flight, west, back south up the second,
            // then east onto the top landing.
            play.Stand(-42f, 150.5f, 0);                       // at the foot of the first flight
            play.WalkTo(-42f, 158.5f);
            Assert.InRange(play.At.y, 4.7f, 4.8f);             // the landing between the flights
            play.WalkTo(-43.35f, 158.5f);
            play.WalkTo(-43.35f, 151.3f);
            play.WalkTo(-42f, 151.5f);
            Assert.Equal(9.49f, play.At.y, 1);                 // the top landing
            play.WalkTo(-42f, 159f, 5f);                       // along the bridge to the gallery
            // On failure the message carries where he stands and his yaw.
            Assert.True(play.Prompt == "[E]  Climb up the tanki", $"at {play.At} yaw {play.Player.transform.eulerAngles.y} prompt {play.Prompt}");
            play.Press("e");
            // Twelve seconds for the ladder climb to the lid.
            play.Frames(12f);
            Assert.Equal(13.4f, play.At.y, 1);                 // on the lid
            Assert.Equal("[E]  Climb down", play.Prompt);
            play.Press("e");
            // Climbing down brings him to the top landing's height.
            play.Frames(5f);
            Assert.Equal(9.49f, play.At.y, 1);
        }
    }
}
