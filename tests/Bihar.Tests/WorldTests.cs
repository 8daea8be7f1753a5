/*
 * Checks behaviour that spans a whole level. The checks cover each level's spawn, switching levels
 * by F5 and F6 and by walking through doorways, and the map edge. They also cover the minimap and
 * big map, the HUD's money, toasts and fade, the fullscreen keys, looping sound zones, moving
 * scenery, and which static renderers carry colliders. Each test opens Play on the default level
 * or a named one and drives it by keys, frames and direct calls. Share measures how much of a clip
 * stretch sounds at one pitch, for the sound zone test.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Bihar.Tests
{
    /// Levels, doorways, the map, the HUD, sound, the live scenery and the solid-by-default rule.
    public class WorldTests
    {
        [Fact]
        public void TheGalleryStartsAtItsSpawn()
        {
            // The Gallery, opened directly, starts him at its spawn of x -10, z 2 with the usual
            // ₹50.
            using var play = new Play("Gallery");
            Assert.Contains("[Gallery] built", play.Log);
            Assert.Equal(-10f, play.At.x, 1);
            Assert.Equal(2f, play.At.z, 1);
            Assert.Contains("₹ 50", play.Texts);
        }

        [Fact]
        public void F5AndF6FlipTheLevelsEachWithItsPlayerCameraHudAndMap()
        {
            using var play = new Play();
            // F5 swaps Phulera and the bazaar, F6 swaps Phulera and the Gallery. Each switch gets
            // half a second to load.
            play.Press("f5");
            play.Frames(0.5f);
            Assert.Equal("FakauliBazaar", SceneManager.GetActiveScene().name);
            Assert.Equal(-88f, play.At.x, 1);                    // at Arrival_fromPhulera
            Assert.Equal(90f, play.Player.transform.eulerAngles.y, 0);
            Assert.NotNull(Camera.main.GetComponent<FollowCamera>());
            Assert.NotNull(Object.FindFirstObjectByType<MapSystem>());
            Assert.Contains("₹ 50", play.Texts);
            // Inactive children are included, so hidden map text still counts.
            Assert.Contains("TOWN MAP", Object.FindFirstObjectByType<MapSystem>().GetComponentsInChildren<Text>(true).Select(t => t.text));
            play.Press("f5");
            play.Frames(0.5f);
            Assert.Equal("Phulera", SceneManager.GetActiveScene().name);
            play.Press("f6");
            play.Frames(0.5f);
            Assert.Equal("Gallery", SceneManager.GetActiveScene().name);
            play.Press("f6");
            play.Frames(0.5f);
            Assert.Equal("Phulera", SceneManager.GetActiveScene().name);
            // After four switches only one player remains.
            Assert.Single(Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None));
        }

        [Fact]
        public void TheEastDoorwayLeadsToTheBazaarAndItsWestDoorwayBack()
        {
            using var play = new Play();
            play.Stand(236f, 0f, 90);
            // Walking east through the doorway until its message shows, within three seconds; then
            // time to load and place him.
            play.HoldUntil("w", () => play.Shows("Fakauli Bazaar ki taraf..."), 3f);
            play.Frames(1f);
            Assert.Equal("FakauliBazaar", SceneManager.GetActiveScene().name);
            play.Frames(0.5f);
            Assert.Equal(-88f, play.At.x, 0);

            play.Stand(-88f, 0f, 270);
            // The bazaar's west doorway is farther, so it is given up to six seconds.
            play.HoldUntil("w", () => play.Shows("Phulera ki taraf..."), 6f);
            play.Frames(1f);
            Assert.Equal("Phulera", SceneManager.GetActiveScene().name);
            play.Frames(0.5f);
            Assert.Equal(230f, play.At.x, 0);                     // at Arrival_fromBazaar
            Assert.Equal(-2f, play.At.z, 0);
        }

        [Fact]
        public void TheMapEdgeStopsHim()
        {
            using var play = new Play("FakauliBazaar");
            play.Stand(64f, 0f, 90);
            // Two seconds of sprint from x 64 would pass 70 without the edge.
            play.Hold("w+leftShift", 2f);
            Assert.InRange(play.At.x, 69f, 69.8f);                 // the edge stands at x 70
        }

        [Fact]
        public void TheMapShowsABlipPerMarkerAndMOpensTheBigMap()
        {
            using var play = new Play();
            // A few frames let the markers register before they are counted.
            play.Frames(0.2f);
            var labels = MapMarker.All.Select(m => m.label).ToList();
            Assert.Contains("Paani tanki", labels);
            // One minimap blip for each marker.
            Assert.Equal(MapMarker.All.Count, GameObject.FindObjectsByType<Image>(FindObjectsSortMode.None).Count(i => i.name == "Blip"));
            Assert.DoesNotContain("VILLAGE MAP", play.Texts);
            play.Press("m");
            Assert.Contains("VILLAGE MAP", play.Texts);
            Assert.Contains("Paani tanki", play.Texts);          // a labelled pin per marker
            Assert.Contains("Bus stop", play.Texts);
            var pin = GameObject.FindObjectsByType<Image>(FindObjectsSortMode.None).First(i => i.name == "Pin").transform;
            // From the pin to its label, which must be level on x and higher.
            var above = pin.GetComponentInChildren<Text>().transform.position - pin.position;
            Assert.Equal(0f, above.x, 1);                          // the name stands straight above its pin
            Assert.True(above.y > 0f);
            play.Press("escape");
            Assert.DoesNotContain("VILLAGE MAP", play.Texts);
            play.Press("m");
            // A second M closes what the first opened.
            play.Press("m");
            Assert.DoesNotContain("VILLAGE MAP", play.Texts);
            // The map's textures are taken before the switch, for checking afterward.
            var views = Object.FindFirstObjectByType<MapSystem>().GetComponentsInChildren<RawImage>(true).Select(v => v.texture).ToList();
            play.Press("f5");
            play.Frames(0.5f);
            // A destroyed Unity object tests false, so each texture must be gone.
            Assert.All(views, v => Assert.False(v));               // the old level's map lets its render textures go
        }

        [Fact]
        public void TheHudShowsMoneyItsChangeAndToastsForTheirTime()
        {
            using var play = new Play();
            // Earning ₹5 on ₹50 shows ₹55 and a +₹5 change. The change is still up at 2 seconds
            // and gone by 2.4.
            GameState.Earn(5);
            play.Frames(Play.Step);
            Assert.Contains("₹ 55", play.Texts);
            Assert.Contains("+₹5", play.Texts);
            play.Frames(2f);
            Assert.Contains("+₹5", play.Texts);
            play.Frames(0.4f);
            Assert.DoesNotContain("+₹5", play.Texts);

            // A one-second toast shows at 0.9 seconds and is gone by 1.1.
            Hud.Get().Toast("Namaste", 1f);
            play.Frames(0.9f);
            Assert.Contains("Namaste", play.Texts);
            play.Frames(0.2f);
            Assert.DoesNotContain("Namaste", play.Texts);

            var fader = Hud.Get().GetComponentsInChildren<Image>().Single(i => i.name == "Fade");
            // After 0.4 seconds the fade image must be fully opaque.
            Hud.Get().StartCoroutine(Hud.Get().Fade(1f, 0.3f));
            play.Frames(0.4f);
            Assert.Equal(1f, fader.color.a);
        }

        [Theory]
        [InlineData("f11")]
        [InlineData("leftAlt+enter")]
        [InlineData("leftCtrl+leftMeta+f")]
        public void FullscreenTogglesAndSaysSo(string keys)
        {
            using var play = new Play();
            // Each key set toggles: once to fullscreen window, again back to windowed, with a
            // message each way.
            play.Press(keys);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            Assert.Contains("Fullscreen  (F11 to exit)", play.Texts);
            play.Press(keys);
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Contains("Windowed", play.Texts);
        }

        [Fact]
        public void EachSoundZoneLoopsItsClipFromItsOwnOffset()
        {
            using var play = new Play("FakauliBazaar");
            var zones = Object.FindObjectsByType<SoundZone>(FindObjectsSortMode.None);
            var playing = zones.Where(z => z.playOnStart).Select(z => z.GetComponent<AudioSource>()).ToList();
            // Every zone that plays on start loops a clip over two seconds long.
            Assert.All(playing, a => Assert.True(a.isPlaying && a.loop && a.clip.length > 2f));
            // More than half the zones must be at distinct playback times, so they do not sound in
            // step; six zones need four distinct times.
            Assert.True(playing.Select(a => a.time).Distinct().Count() > playing.Count / 2);
            Assert.Contains(zones, z => z.kind == SoundZone.Kind.BazaarMurmur);
            // The pump's water is the one zone that does not play on start.
            var pumpWater = zones.Single(z => !z.playOnStart).GetComponent<AudioSource>();
            Assert.False(pumpWater.isPlaying);                      // only while the pump runs
            // A fiftieth of a second from 0.99 seconds, tested at 1900 + 300·sin 3, about 1942 Hz.
            Assert.True(Share(zones, SoundZone.Kind.PressureCooker, 0.99f, 0.02f, 1900 + 300 * Mathf.Sin(3f)) > 0.4f);   // the whistle at its pitch
            Assert.True(Share(zones, SoundZone.Kind.Radio, 4.27f, 0.1f, 293.7f) > 0.4f);                               // the tune's first note, late in the loop
        }

        /// The share of a zone's clip, from a second for a while, that sounds at one pitch.
        static double Share(SoundZone[] zones, SoundZone.Kind kind, float from, float seconds, float hz)
        {
            // Reads seconds × sample rate samples, starting at sample from × sample rate,
            // truncated.
            var clip = zones.First(z => z.kind == kind).GetComponent<AudioSource>().clip;
            var s = new float[(int)(seconds * clip.frequency)];
            clip.GetData(s, (int)(from * clip.frequency));
            double re = 0, im = 0, all = 0;
            for (int i = 0; i < s.Length; i++)
            {
                // The phase of a pure tone at hz for sample i; summing against cos and sin gives
                // that frequency's component.
                double a = 2 * System.Math.PI * hz * i / clip.frequency;
                re += s[i] * System.Math.Cos(a); im += s[i] * System.Math.Sin(a); all += s[i] * s[i];
            }
            // Twice the component's power over the sample count and the total power. A pure sine
            // at hz over whole cycles gives 1: im is A·N/2, the total power is A²·N/2, and
            // 2·A²N²/4/N/(A²N/2) = 1. A silent stretch makes all zero and the result NaN, which
            // fails a > 0.4 check.
            return 2 * (re * re + im * im) / s.Length / all;
        }

        [Fact]
        public void FansSpinAwningsSwayLedsChaseAndFaultyTubesFlicker()
        {
            using var play = new Play("FakauliBazaar");
            var fan = Object.FindFirstObjectByType<Spinner>().transform;
            var sway = Object.FindFirstObjectByType<Sway>().transform;
            var led = Object.FindFirstObjectByType<LedChase>();
            // The first tube marked faulty, as only those flicker.
            var tube = Object.FindObjectsByType<TubeFlicker>(FindObjectsSortMode.None).First(t => t.faulty);
            var fanAt = fan.localRotation;
            var swayAt = sway.localRotation;
            var colour = new MaterialPropertyBlock();
            // The first LED segment's colour from its property block, read again after 0.2 seconds
            // to see the chase move on.
            led.segments[0].GetPropertyBlock(colour);
            var first = colour.GetColor("_BaseColor");
            var levels = new System.Collections.Generic.HashSet<float>();
            play.Frames(0.2f);
            led.segments[0].GetPropertyBlock(colour);
            Assert.NotEqual(first, colour.GetColor("_BaseColor"));
            // Each frame's lamp intensity is kept, so more than one level over six seconds shows a
            // flicker.
            play.Frames(6f, () => levels.Add(tube.lamp.intensity));
            // The fan must turn past a degree, the awning sway past a hundredth.
            Assert.True(Quaternion.Angle(fanAt, fan.localRotation) > 1f);
            Assert.True(Quaternion.Angle(swayAt, sway.localRotation) > 0.01f);
            Assert.True(levels.Count > 1);
        }

        [Fact]
        public void VisibleStaticPropsAreSolidUnlessPassableOrFurniture()
        {
            using var play = new Play();
            var statics = GameObject.Find("Static").transform;
            var renderers = statics.GetComponentsInChildren<MeshRenderer>();
            // Under the Static root, every door is solid, while leaves, paper and the welcome sign
            // are not.
            Assert.All(renderers.Where(r => r.name == "Door"), r => Assert.NotNull(r.GetComponent<Collider>()));
            Assert.DoesNotContain(renderers, r => (r.name == "Leaves" || r.name == "Paper" || r.name == "Welcome") && r.GetComponent<Collider>());
            var bench = renderers.Single(r => r.name == "Bench" && r.transform.parent.name == "BusStop");
            // The bus stop bench has no collider of its own.
            Assert.Null(bench.GetComponent<Collider>());              // inside the bench's own blocker
            // Legs under furniture, such as a charpai, carry no collider.
            var charpai = renderers.Where(r => r.GetComponentInParent<Furniture>() && r.name == "Leg");
            Assert.NotEmpty(charpai);
            Assert.DoesNotContain(charpai, r => r.GetComponent<Collider>());
        }
    }
}
