/*
 * Checks game rules directly against small hand-built scenes or the built village. Bare clears the
 * world on entering and on leaving, so the LocalPath, prompt, solidity and sound tests start from
 * no level and only see the objects they create. Wall makes a cube 2 m tall and returns its
 * bounds, which the path tests sample against. The money test runs between EngineHost.Start and
 * End, and the house test loads Phulera through Play. It then checks that house bodies stay off
 * the Landmarks rectangles and the Roads centre lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Bihar.Tests
{
    /// The rules the game's jobs rest on, tested through the game's own code.
    public class RuleTests
    {
        /// An empty world for the test's own objects (no level loads), cleared again after.
        sealed class Bare : IDisposable
        {
            /// <summary>
            /// The host is ended without being started again, so no level is built.
            /// </summary>
            public Bare() => EngineHost.End();
            public void Dispose() => EngineHost.End();
        }

        /// <summary>
        /// The cube spans y 0 to 2, and the returned bounds match its scale, so a point at height 1
        /// m lies inside the wall only where it is over the wall's footprint.
        /// </summary>
        static Bounds Wall(float x, float z, float sx, float sz)
        {
            var w = GameObject.CreatePrimitive(PrimitiveType.Cube);
            w.transform.position = new Vector3(x, 1, z);
            w.transform.localScale = new Vector3(sx, 2, sz);
            return new Bounds(w.transform.position, w.transform.localScale);
        }

        [Fact]
        public void LocalPathGoesRoundAWallAndNeverThroughIt()
        {
            using var world = new Bare();
            // The wall spans x -2 to 2 and z 2.75 to 3.25, straight between the start and the
            // goal.
            var wall = Wall(0, 3, 4, .5f);
            // The goal is off the grid's cells, so path[^1] equalling it exactly shows that the
            // goal itself is appended.
            var goal = new Vector3(.1f, 0, 6.1f);                      // off the grid's cells
            var path = LocalPath.Find(Vector3.zero, goal, .35f, 1.8f, out bool reached);
            Assert.NotNull(path);
            Assert.True(reached);
            Assert.Equal(goal, path[^1]);
            Assert.Contains(path, p => Mathf.Abs(p.x) > 2);          // it bends round the wall's end
            var prev = Vector3.zero;
            foreach (var p in path)
            {
                // Each segment is sampled at 101 points, raised by 1 m into the wall's height
                // range, since path points lie on the ground.
                for (float t = 0; t <= 1; t += .01f)
                    Assert.False(wall.Contains(Vector3.Lerp(prev, p, t) + Vector3.up), $"through the wall at {Vector3.Lerp(prev, p, t)}");
                prev = p;
            }
        }

        [Fact]
        public void LocalPathFindsNoRouteToAWalledInGoal()
        {
            using var world = new Bare();
            // Walls at z 4 and 8 span x -2.25 to 2.25, and walls at x -2 and 2 span z 3.75 to
            // 8.25, so together they close a ring around (0, 6).
            Wall(0, 4, 4.5f, .5f); Wall(0, 8, 4.5f, .5f); Wall(-2, 6, .5f, 4.5f); Wall(2, 6, .5f, 4.5f);
            Assert.Null(LocalPath.Find(Vector3.zero, new Vector3(0, 0, 6), .35f, 1.8f, out _));
        }

        [Fact]
        public void LocalPathEndsOnTheNearestFreeCellWhenTheGoalIsInsideABox()
        {
            using var world = new Bare();
            var box = Wall(0, 6, 1, 1);
            var path = LocalPath.Find(Vector3.zero, new Vector3(0, 0, 6), .35f, 1.8f, out bool reached);
            Assert.NotNull(path);
            Assert.False(reached);
            var end = path[^1];
            // The end point, raised 1 m, must be more than 0.35 from the box. The box's half-width
            // is 0.5, so the nearest allowed end is about 0.85 from the goal, inside the 0.8 to
            // 1.1 range checked next.
            Assert.True(box.SqrDistance(end + Vector3.up) > .35f * .35f, $"ends in the box at {end}");
            Assert.InRange(Vector3.Distance(end, new Vector3(0, 0, 6)), .8f, 1.1f);
        }

        [Fact]
        public void MoneyIsNeverSpentPastWhatThereIs()
        {
            EngineHost.Start();                     // resets GameState: ₹50, no listeners
            try
            {
                var changes = new List<(int total, int change)>();
                GameState.MoneyChanged += (total, change) => changes.Add((total, change));
                // A failed spend leaves the money unchanged and raises no MoneyChanged event.
                Assert.False(GameState.Spend(51));
                Assert.Equal(50, GameState.Money);
                Assert.Empty(changes);
                GameState.Earn(10);
                Assert.Equal((60, 10), changes[^1]);
                // Spending exactly all of it succeeds and reports (0, -60); after that, even 1
                // cannot be spent, and no third event is added.
                Assert.True(GameState.Spend(60));
                Assert.Equal(0, GameState.Money);
                Assert.Equal((0, -60), changes[^1]);
                Assert.False(GameState.Spend(1));
                Assert.Equal(2, changes.Count);
            }
            finally { EngineHost.End(); }
        }

        [Theory]
        [InlineData(0, "Sit", "[E]  Sit")]
        [InlineData(10, "Buy chai", "[E]  Buy chai  —  ₹10")]
        public void PromptShowsTheCostOnlyWhenThereIsOne(int cost, string verb, string prompt)
        {
            using var world = new Bare();
            var use = new GameObject("Use").AddComponent<Interactable>();
            use.cost = cost;
            use.verb = verb;
            Assert.Equal(prompt, use.Prompt);
        }

        [Fact]
        public void SolidByDefaultWallsOnlyTheSolidProps()
        {
            using var world = new Bare();
            // Every material is made from the same shader; only its name differs between the cases
            // below.
            Material M(string name) => new Material(Shader.Find("x")) { name = name };
            var root = new GameObject("Props").transform;
            var mud = M("mud");
            GameObject Box(string name, Vector3 at, Material mat = null, Transform parent = null, float size = 1)
                => MeshKit.Block(parent ?? root, name, Vector3.one * size, at, mat ?? mud);
            var bench = new GameObject("Bench");
            bench.transform.SetParent(root, false);
            bench.AddComponent<Furniture>();
            // The blocker is a 4 × 3 × 4 collider on the blocker layer, centred at (30, 1.5, 0),
            // so the crate at x = 30 sits inside it.
            var blocker = new GameObject("Blocker") { layer = PropSet.BlockerLayer };
            blocker.transform.SetParent(root, false);
            blocker.transform.position = new Vector3(30, 1.5f, 0);
            blocker.AddComponent<BoxCollider>().size = new Vector3(4, 3, 4);

            // The only block that should be made solid is a 1 m mud crate on the ground, not under
            // furniture and not inside a blocker.
            var crate = Box("Crate", new Vector3(0, .5f, 0));
            var spared = new[]
            {
                Box("Leaves", new Vector3(3, .5f, 0)), Box("Road", new Vector3(6, .5f, 0)),
                Box("Crate", new Vector3(9, .5f, 0), M("leaf 0")), Box("Crate", new Vector3(12, .5f, 0), M("water")),
                Box("Seat", new Vector3(15, .5f, 0), parent: bench.transform),
                Box("Crate", new Vector3(30, .5f, 0)),                       // inside the blocker
                MeshKit.Block(root, "Crate", new Vector3(.5f, .1f, .5f), new Vector3(18, .05f, 0), mud),   // speck
                MeshKit.Block(root, "Crate", new Vector3(2, .2f, 2), new Vector3(21, 7, 0), mud),          // canopy
            };

            // Apply returns how many colliders it added, so 1 means just the plain crate.
            Assert.Equal(1, SolidByDefault.Apply(root));
            Assert.NotNull(crate.GetComponent<BoxCollider>());
            foreach (var s in spared)
                Assert.True(s.GetComponent<Collider>() == null, $"{s.name} at {s.transform.position} was made solid");
        }

        [Theory]
        [InlineData(SoundZone.Kind.FanHum, 3.75f)]
        [InlineData(SoundZone.Kind.BazaarMurmur, 7.75f)]
        [InlineData(SoundZone.Kind.PressureCooker, 8.75f)]
        [InlineData(SoundZone.Kind.TempleBell, 6.75f)]
        [InlineData(SoundZone.Kind.Radio, 5.75f)]
        [InlineData(SoundZone.Kind.Fire, 4.75f)]
        [InlineData(SoundZone.Kind.Water, 2.75f)]
        public void EachAmbienceLoopsWithoutItsCrossfadedTail(SoundZone.Kind kind, float seconds)
        {
            using var world = new Bare();
            var zone = new GameObject("Zone").AddComponent<SoundZone>();
            zone.kind = kind;
            // One frame lets the new zone set up its AudioSource and clip before the clip is read.
            EngineHost.Frame(Play.Step);
            var clip = zone.GetComponent<AudioSource>().clip;
            Assert.NotNull(clip);
            // The clip length is checked to three decimal places for each kind.
            Assert.Equal(seconds, clip.length, 3);
        }

        // BuildRealLayout's landmarks: centre, frame yaw, planned width and depth (reserved with 1.5 m round them)
        static readonly (float x, float z, float yaw, float w, float d, string name)[] Landmarks =
        {
            (28.5f, 7.8f, 0, 7, 3.2f, "bus stop"), (-37.5f, 128.5f, -90, 14, 8, "panchayat office"),
            (-43, 157.9f, 90, 13.5f, 7, "paani tanki"), (-37.5f, 184.5f, 0, 7, 7, "temple"),
            (-54.5f, 251.5f, -15, 17, 16, "pradhan house"), (12, 166.5f, -15, 4.5f, 6, "chai stall"),
            (6, 214.5f, 0, 2.6f, 2.4f, "gumti"), (81.5f, 276.5f, 0, 40, 30, "cricket ground"),
        };

        // BuildRealLayout's roads and paths, by their centre lines; the highway runs along z = 0
        static readonly float[][] Roads =
        {
            new[] { -150f, 0, 230, 0 },
            new[] { -2.5f, 4.5f, -2.5f, 12.5f, 3, 45, -1, 90, 4, 125, 2, 155 },
            new[] { 3f, 45, -20, 42, -46, 34 }, new[] { 4f, 125, -14, 127, -29, 128.5f },
            new[] { 2f, 160, -28, 168, -58, 160, -66, 154 }, new[] { -3f, 192, -22, 186, -34, 179 },
            new[] { 88f, 250, 86, 262 }, new[] { -96f, 199, -98, 150, -86, 100, -62, 62, -30, 52, 3, 50 },
            new[] { 92f, 194, 78, 140, 58, 95, 30, 70, 1, 66 },
            new[] { 2f, 155, -3, 195, 2, 235, -4, 278 }, new[] { 2f, 172, 45, 179, 92, 194 },
            new[] { -2f, 207, -45, 212, -96, 199 }, new[] { -45f, 212, -50, 228, -54, 241 },
            new[] { 1f, 248, 48, 258, 88, 250 },
        };

        [Fact]
        public void NoVillageHouseStandsOnARoadOrOverALandmark()
        {
            using var play = new Play();
            // Only the Body renderers of lane houses that sit in a "… houses" group or in "Infill
            // house" are counted.
            var bodies = UnityEngine.Object.FindObjectsByType<MeshRenderer>(FindObjectsSortMode.None)
                .Where(r => r.name == "Body" && r.transform.parent.name == "LaneHouse"
                            && (r.transform.parent.parent.name.EndsWith(" houses") || r.transform.parent.parent.name == "Infill house"))
                .ToList();
            Assert.Contains(bodies, b => b.transform.parent.parent.name == "Infill house");
            Assert.True(bodies.Count > 100, $"only {bodies.Count} houses");

            // the house whose body (its own oriented box, shrunk by 5 cm) holds the ground point, if any
            string HouseAt(Vector2 p) => bodies.Where(b =>
            {
                var t = b.transform;
                // The ground point is moved into the body's local space at the body's own height,
                // so rotation and scale are undone before it is compared with the mesh bounds.
                var l = t.InverseTransformPoint(new Vector3(p.x, t.position.y, p.y));
                var m = b.GetComponent<MeshFilter>().sharedMesh.bounds;
                return Mathf.Abs(l.x - m.center.x) < m.extents.x - .05f && Mathf.Abs(l.z - m.center.z) < m.extents.z - .05f;
            }).Select(b => $"{b.transform.parent.parent.name} at {b.bounds.center}").FirstOrDefault();

            foreach (var (x, z, yaw, w, d, name) in Landmarks)
            {
                var rot = Quaternion.Euler(0, yaw, 0);
                // For the bus stop, 7 × 3.2 gives hw = 5 and hd = 3.1, swept every 0.5 m across
                // the turned rectangle.
                float hw = w / 2 + 1.5f, hd = d / 2 + 1.5f;
                for (float u = -hw; u <= hw; u += .5f)
                for (float v = -hd; v <= hd; v += .5f)
                {
                    var q = new Vector3(x, 0, z) + rot * new Vector3(u, 0, v);
                    var house = HouseAt(new Vector2(q.x, q.z));
                    Assert.True(house == null, $"{house} stands over the {name} at {q}");
                }
            }
            foreach (var road in Roads)
                for (int i = 0; i + 3 < road.Length; i += 2)
                {
                    Vector2 a = new(road[i], road[i + 1]), b = new(road[i + 2], road[i + 3]);
                    // The step is 0.25 m divided by the segment's length, so points are checked
                    // every quarter metre along the centre line; the width of the road is not
                    // checked.
                    for (float s = 0; s <= 1; s += .25f / Vector2.Distance(a, b))
                    {
                        var house = HouseAt(Vector2.Lerp(a, b, s));
                        Assert.True(house == null, $"{house} stands on the road at {Vector2.Lerp(a, b, s)}");
                    }
                }
        }
    }
}
