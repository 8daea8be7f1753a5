/*
 * Builds a seeded street scene on Awake: a ground plane and road strip, two rows of randomly sized
 * houses facing a road that runs along X, poles with sagging wires, and fixed props that carry use
 * points, sound zones and lights. Every random value comes from one System.Random seeded from the
 * seed field and drawn in a fixed order, so a given seed always gives the same street. Adding,
 * removing or reordering any R, Chance or Pick call reshuffles everything drawn after it. Geometry
 * goes under two child roots: everything under staticRoot is processed by SolidByDefault and
 * merged by StaticBatchingUtility after Build and AfterBuild, so anything that moves, animates or
 * is toggled is parented to liveRoot instead. House records each footprint, and Poles reads those
 * records for its service drops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Bihar
{
    /// <summary>
    /// The prebuilt street, built when the scene wakes.
    ///
    /// Two hierarchies come out of it:
    ///   Static  every piece that never moves. SolidByDefault marks it solid and
    ///           StaticBatchingUtility merges it down to a handful of meshes.
    ///   Live    the pieces that are scripted or move: shop lights, fans, awnings,
    ///           the pump handle, the chaiwala and the sound zones. These stay out of the batch.
    /// </summary>
    public class BiharStreet : MonoBehaviour
    {
        /// <summary>
        /// Required: Awake logs an error and builds nothing when this is unassigned.
        /// </summary>
        public BiharMaterials mats;
        /// <summary>
        /// Optional prop prefabs; the chai stall checks it and falls back to plain materials or
        /// skips a piece when it or one of its entries is missing.
        /// </summary>
        public PropSet props;
        /// <summary>
        /// Seed for the shared generator; changing it changes every random size, choice and gap in
        /// the street.
        /// </summary>
        public int seed = 20261207;

        /// <summary>
        /// Street span along X; houses fill from streetStart up to streetEnd minus 10, and the
        /// ground, poles and map edge extend past both ends.
        /// </summary>
        public float streetStart = -80f;
        public float streetEnd = 52f;
        /// <summary>
        /// Half the road width, so the road strip is roadHalf * 2 wide on Z.
        /// </summary>
        public float roadHalf = 3.6f;
        /// <summary>
        /// Z distance from the road centre line to each row of house facades; facades sit at +front
        /// and -front.
        /// </summary>
        public float front = 7.2f;

        /// <summary>
        /// Shared by R, Chance and Pick, and created in Awake before Build, so none of them may be
        /// called earlier.
        /// </summary>
        protected System.Random rng;
        /// <summary>
        /// Runs across both sides of the street so consecutive shops cycle through mats.signs in
        /// order.
        /// </summary>
        private int signIndex;
        /// <summary>
        /// Both roots sit at local zero under this transform, so a position in one root lines up
        /// with the same position in the other; HandPump and LittiCart rely on this when they split
        /// one prop across both roots.
        /// </summary>
        protected Transform staticRoot, liveRoot;
        /// <summary>
        /// One record per house: facade centre on the ground, roof height, side (-1 or +1), left X
        /// edge and width. Poles reads these records for its service drops.
        /// </summary>
        private readonly List<(Vector3 foot, float top, int side, float xStart, float width)> houses = new List<(Vector3, float, int, float, float)>();

        /// <summary>
        /// Uniform float in [a, b); for example, R(4.8, 9.5) gives a house width between 4.8 and
        /// 9.5.
        /// </summary>
        protected float R(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }
        /// <summary>
        /// True with probability p, so Chance(0.07) is true about 7 times in 100.
        /// </summary>
        protected bool Chance(float p) { return rng.NextDouble() < p; }
        /// <summary>
        /// Uniform pick from the list; an empty list would throw.
        /// </summary>
        protected T Pick<T>(IList<T> list) { return list[rng.Next(list.Count)]; }

        /// <summary>
        /// Runs in a fixed order: roots, then Build, then AfterBuild, then collision marking, then
        /// batching. Anything added under staticRoot after Combine is not merged.
        /// </summary>
        private void Awake()
        {
            // Returns before the generator and roots exist, so nothing is built and nothing is
            // batched.
            if (!mats) { Debug.LogError(GetType().Name + ": no material set assigned"); return; }
            // A fresh generator on each Awake means the same seed rebuilds the same layout.
            rng = new System.Random(seed);

            // worldPositionStays is false, so both roots take this object's transform with no
            // local offset.
            staticRoot = new GameObject("Static").transform; staticRoot.SetParent(transform, false);
            liveRoot = new GameObject("Live").transform; liveRoot.SetParent(transform, false);

            Build();
            AfterBuild();

            // The count returned by Apply is passed on to Audit only when the process was launched
            // with the -audit argument.
            int open = SolidByDefault.Apply(staticRoot);
            if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-audit") >= 0)
                SolidByDefault.Audit(staticRoot, open);
            // Must run last; every static piece has to be parented under staticRoot before the
            // merge.
            StaticBatchingUtility.Combine(staticRoot.gameObject);
        }

        /// <summary>Override to place the door(s) and the boundary once the street exists.</summary>
        protected virtual void AfterBuild()
        {
            // The village lies to the west, down the path the player came in on.
            SceneLink.Create(liveRoot, new Vector3(streetStart - 14f, 1f, 0f),
                new Vector3(3f, 4f, 12f), "Phulera", "Arrival_fromBazaar", "Phulera ki taraf...");
            // The arrival point sits 6 units east of the exit trigger and faces +X, into the
            // street, so arriving there does not leave the player inside the exit volume.
            SceneLink.Arrival(liveRoot, "Arrival_fromPhulera",
                new Vector3(streetStart - 8f, 0.1f, 0f), 90f);
            // The boundary rectangle spans X from 20 before streetStart to 18 past streetEnd, and
            // Z over ±22, so it encloses the 40-unit ground overhang and the back of houses up to
            // 13 deep.
            MapEdge.Build(liveRoot, Rect.MinMaxRect(streetStart - 20f, -22f, streetEnd + 18f, 22f), 40f);
        }

        /// <summary>
        /// Subclasses can override this to build a different layout; the base order matters because
        /// Poles reads the house list that the loop fills.
        /// </summary>
        protected virtual void Build()
        {
            BuildGround();
            // side takes the values -1 and +1 only, one row of houses on each side of the road.
            for (int side = -1; side <= 1; side += 2)
            {
                float x = streetStart;
                // Stops 10 short of streetEnd. Widths are drawn one at a time, so the last house
                // can reach past that limit by up to its own width.
                while (x < streetEnd - 10f)
                {
                    // The width is drawn even when the plot ends up as a gap, so the draw sequence
                    // does not depend on the gap outcome.
                    float w = R(4.8f, 9.5f);
                    if (Chance(0.07f)) { x += R(3f, 5f); continue; }  // open plot / gap
                    House(x, w, side);
                    // A gap of 0 to 0.2 separates neighbouring houses, so adjacent bodies never
                    // overlap along X.
                    x += w + R(0f, 0.2f);
                }
            }
            Poles();
            StreetProps();
        }

        private void BuildGround()
        {
            // The ground strips run 20 past each end of the street; the drains and plinths use len
            // - 40, which is exactly the street span.
            float len = streetEnd - streetStart + 40f;
            float midX = (streetStart + streetEnd) * 0.5f;
            // The ground plane is a fixed 600 by 400, independent of the street length, and its
            // top face sits at y = 0.
            MeshKit.Block(staticRoot, "Ground", new Vector3(600, 0.2f, 400), new Vector3(0, -0.1f, 0), mats.ground, true, false);
            MeshKit.Block(staticRoot, "Road", new Vector3(len, 0.04f, roadHalf * 2), new Vector3(midX, 0, 0), mats.road, false, false);
            for (int s = -1; s <= 1; s += 2)
            {
                // The drain centre sits 1 inside the facade line; with front 7.2 that is z = ±6.2.
                float z = s * (front - 1f);
                MeshKit.Block(staticRoot, "Drain", new Vector3(len - 40, 0.05f, 0.6f), new Vector3(midX, -0.02f, z), mats.darkConcrete, false, false);
                // The two lips sit 0.38 either side of the drain centre, just outside its 0.6
                // width.
                MeshKit.Block(staticRoot, "DrainLip", new Vector3(len - 40, 0.22f, 0.16f), new Vector3(midX, 0.11f, z - 0.38f), mats.concrete, false, true);
                MeshKit.Block(staticRoot, "DrainLip", new Vector3(len - 40, 0.22f, 0.16f), new Vector3(midX, 0.11f, z + 0.38f), mats.concrete, false, true);
                // The plinth runs along the facade foot, from front - 0.8 to front.
                MeshKit.Block(staticRoot, "Plinth", new Vector3(len - 40, 0.3f, 0.8f), new Vector3(midX, 0.15f, s * (front - 0.4f)), mats.concrete, true, true);
            }
        }

        // ─── building stack ──────────────────────────────────────────────────────

        private void House(float x0, float width, int side)
        {
            // House draws depth, storeys, wall material and the per-feature chances in a fixed
            // order; reordering them changes every later house.
            float depth = R(9f, 13f);
            float storeyH = 3.1f;
            // Duplicates weight the pick: 1 and 4 storeys come up with chance 1/7 each, 2 storeys
            // with 2/7 and 3 storeys with 3/7.
            int storeys = Pick(new[] { 1, 2, 2, 3, 3, 3, 4 });
            float height = storeys * storeyH;
            float cx = x0 + width / 2f;
            // The facade plane sits at z = side * front, and the body extends away from the road
            // from there.
            float zf = side * front;
            // F(o) moves o toward the road from the facade. For side +1 with front 7.2, F(0.03) =
            // 7.17, just in front of the wall, while F(-1.25) = 8.45 lies inside the body.
            int toward = -side;                          // offsets from the facade run toward the street
            // The signboard quad is turned 180° on the -Z side so that it faces the road from
            // either row.
            float yaw = side < 0 ? 180f : 0f;
            // The index in the name is the house count before this house is added, so names are
            // unique and sequential.
            var root = new GameObject($"House {houses.Count}").transform;
            root.SetParent(staticRoot, false);

            float F(float o) { return zf + toward * o; }

            Material wall = Chance(0.18f) ? mats.plasterRaw : Pick(mats.plaster);
            // The body is centred at side * (front + depth / 2). With depth 10 on side +1 that is
            // z = 12.2, spanning 7.2 to 17.2, so its near face is the facade plane.
            MeshKit.Block(root, "Body", new Vector3(width, height, depth), new Vector3(cx, height / 2f, side * (front + depth / 2f)), wall, true, true);

            // ground floor: shop shutter, open shop, or a dwelling door
            if (Chance(0.78f))
            {
                // The shop front is 1 narrower than the house, leaving 0.5 of wall on each side.
                float sw = width - 1f;
                if (Chance(0.45f)) OpenShop(root, cx, sw, side, F);
                else MeshKit.Block(root, "Shutter", new Vector3(sw, 2.6f, 0.06f), new Vector3(cx, 1.6f, F(0.03f)), mats.shutter, false, true);

                // The modulo wraps the shared counter; an empty signs array would divide by zero
                // here.
                Material sign = mats.signs[signIndex++ % mats.signs.Length];
                MeshKit.Block(root, "SignFrame", new Vector3(sw + 0.2f, 0.95f, 0.08f), new Vector3(cx, 3.45f, F(0.06f)), mats.metal, false, true);
                // The board sits 0.05 in front of its frame so the two surfaces do not overlap.
                MeshKit.Part(root, "Signboard", Quad(), sign, new Vector3(cx, 3.45f, F(0.11f)), new Vector3(sw + 0.1f, 0.88f, 1f), false, false)
                    .transform.localRotation = Quaternion.Euler(0, yaw, 0);
                // LED chase lights run around the bigger boards
                if (sign.name.Contains("durga") || sign.name.Contains("mishra"))
                    LedBorder(liveRoot, cx, 3.45f, F(0.14f), sw + 0.3f, 1.05f, yaw);

                if (Chance(0.55f)) Awning(root, cx, sw, side, F);
            }
            else
            {
                // Dwellings have a door at 30% of the width and a barred window at 70%, so the two
                // never overlap on a house at least 4.8 wide.
                MeshKit.Block(root, "Door", new Vector3(1.2f, 2.3f, 0.1f), new Vector3(x0 + width * 0.3f, 1.45f, F(0.03f)), mats.wood, false, true);
                MeshKit.Block(root, "Window", new Vector3(1.4f, 1.1f, 0.05f), new Vector3(x0 + width * 0.7f, 1.7f, F(0.02f)), mats.glass, false, false);
                Grill(root, x0 + width * 0.7f, 1.7f, F(0.07f), 1.5f, 1.2f);
            }

            // upper floors
            for (int f = 1; f < storeys; f++)
            {
                // Windows are centred 1.5 above each floor line; with a storey height of 3.1,
                // floor 1 puts them at y = 4.6.
                float fy = f * storeyH + 1.5f;
                // Houses wider than 6.5 get two window bays at 28% and 72% of the width; narrower
                // ones get a single centred bay.
                int bays = width > 6.5f ? 2 : 1;
                for (int b = 0; b < bays; b++)
                {
                    float wx = x0 + width * (bays == 1 ? 0.5f : (b == 0 ? 0.28f : 0.72f));
                    // F(-0.01) sets the glass just behind the facade, with the grill 0.06 in front
                    // of it and the chajja 0.3 out.
                    MeshKit.Block(root, "Glass", new Vector3(1.3f, 1.3f, 0.06f), new Vector3(wx, fy, F(-0.01f)), mats.glass, false, false);
                    Grill(root, wx, fy, F(0.06f), 1.3f, 1.3f);
                    MeshKit.Block(root, "Chajja", new Vector3(1.8f, 0.08f, 0.6f), new Vector3(wx, fy + 0.85f, F(0.3f)), mats.concrete, true, true);
                }
                // The balcony is drawn before the band, and its chance is drawn after the bay
                // loop, as part of the per-floor draw order.
                if (Chance(0.45f)) Balcony(root, cx, f * storeyH, width, side, F, wall);
                // floor band
                MeshKit.Block(root, "FloorBand", new Vector3(width + 0.05f, 0.18f, 0.12f), new Vector3(cx, f * storeyH, F(0.04f)), mats.concrete, false, true);
            }

            // parapets front and back, and often a water tank on the roof
            MeshKit.Block(root, "Parapet", new Vector3(width, 0.9f, 0.15f), new Vector3(cx, height + 0.45f, F(-0.08f)), wall, false, true);
            // The back parapet sits 0.08 inside the rear face of the body, at zf + side * (depth -
            // 0.08).
            MeshKit.Block(root, "Parapet", new Vector3(width, 0.9f, 0.15f), new Vector3(cx, height + 0.45f, zf + side * (depth - 0.08f)), wall, false, true);
            if (Chance(0.75f))
            {
                // The tank keeps at least 1.2 from the side walls and 2 from the front and back.
                // The narrowest house is 4.8 wide and the shallowest 9 deep, so both ranges stay
                // valid.
                Vector3 tp = new Vector3(x0 + R(1.2f, width - 1.2f), height, zf + side * R(2f, depth - 2f));
                MeshKit.Block(root, "TankStand", new Vector3(1.6f, 0.6f, 1.6f), tp + Vector3.up * 0.3f, mats.concrete, false, true);
                MeshKit.Cyl(root, "WaterTank", 0.6f, 1.3f, tp + Vector3.up * 0.6f, mats.tank, false);
            }

            // pillar stubs left for a future floor, with iron rods standing
            if (Chance(0.55f))
            {
                // One stub at each roof corner, inset by 0.25 on X and 0.3 on Z, each with four
                // rebars on a 0.2 square grid, which makes 16 rods when the feature appears.
                foreach (float px in new[] { x0 + 0.25f, x0 + width - 0.25f })
                {
                    foreach (float pz in new[] { zf + side * 0.3f, zf + side * (depth - 0.3f) })
                    {
                        MeshKit.Block(root, "ColumnStub", new Vector3(0.35f, 0.5f, 0.35f), new Vector3(px, height + 0.25f, pz), mats.concrete, false, true);
                        // Each rod tilts by up to 6° on X and Z so the rods do not stand perfectly
                        // parallel.
                        for (int r = 0; r < 4; r++)
                            MeshKit.Cyl(root, "Rebar", 0.012f, R(0.9f, 1.4f),
                                new Vector3(px + (r % 2 == 0 ? -0.1f : 0.1f), height + 0.5f, pz + (r < 2 ? -0.1f : 0.1f)),
                                mats.rebar, false).transform.localRotation = Quaternion.Euler(R(-6f, 6f), 0, R(-6f, 6f));
                    }
                }
            }

            if (Chance(0.3f))
            {
                // The unfinished wall is 40% to 70% of the house width and starts 0.2 from its
                // left edge, so it never reaches the right edge.
                float useW = width * R(0.4f, 0.7f), useH = R(1.2f, 2.4f);
                MeshKit.Block(root, "UnfinishedWall", new Vector3(useW, useH, 0.25f), new Vector3(x0 + useW / 2f + 0.2f, height + useH / 2f, zf + side * depth * 0.6f), mats.brick, false, true);
            }
            // The dish sits 1 in from the right edge and 1 back from the facade; its X tilt of
            // -side * 60 faces it the same way on both rows.
            if (Chance(0.35f))
                MeshKit.Part(root, "Dish", MeshKit.Sphere(), mats.white, new Vector3(x0 + width - 1f, height + 1.3f, zf + side * 1f), new Vector3(0.8f, 0.25f, 0.8f), false, true)
                    .transform.localRotation = Quaternion.Euler(-side * 60f, 0, 0);

            // The record keeps the facade centre, not the body centre, so service drops land on
            // the front wall.
            houses.Add((new Vector3(cx, 0f, zf), height, side, x0, width));
        }

        /// <summary>
        /// Fills an open ground floor. The shelves, goods and counter are static, while the fan,
        /// tube light and radio go under liveRoot because they are scripted.
        /// </summary>
        protected void OpenShop(Transform root, float cx, float sw, int side, System.Func<float, float> F)
        {
            // shelves of goods behind an open front
            MeshKit.Block(root, "ShopInterior", new Vector3(sw, 2.6f, 2.4f), new Vector3(cx, 1.6f, F(-1.25f)), mats.interior, false, false);
            // Three shelves of seven items each. Items are sw / 8.5 wide on a step of sw / 7.4;
            // for sw = 5 the last item ends at cx + 2.32, inside the 2.5 half width.
            for (int sh = 0; sh < 3; sh++)
                for (int it = 0; it < 7; it++)
                    MeshKit.Block(root, "Goods", new Vector3(sw / 8.5f, 0.32f, 0.3f),
                        new Vector3(cx - sw / 2f + (it + 0.7f) * sw / 7.4f, 0.9f + sh * 0.7f, F(-2.2f)), Pick(mats.goods), false, true);
            // The counter sits 0.3 inside the opening and the goods 2.2 inside, so the counter
            // stands between the street and the shelves.
            MeshKit.Block(root, "Counter", new Vector3(sw * 0.8f, 0.9f, 0.5f), new Vector3(cx, 0.75f, F(-0.3f)), mats.wood, true, true);

            // ceiling fan
            var fan = new GameObject("CeilingFan").transform; fan.SetParent(liveRoot, false);
            // The fan is placed by position only, so it takes liveRoot's orientation and the
            // spinner turns it about its own vertical axis.
            fan.localPosition = new Vector3(cx, 2.65f, F(-1.2f));
            MeshKit.Cyl(fan, "Rod", 0.02f, 0.25f, Vector3.zero, mats.metal, false);
            // Each blade is offset 0.36 along X under its own pivot, and the pivots are turned 0°,
            // 120° and 240° to spread three blades evenly around the rod.
            for (int k = 0; k < 3; k++)
            {
                var blade = MeshKit.Block(fan, "Blade", new Vector3(0.62f, 0.012f, 0.1f), new Vector3(0.36f, 0, 0), mats.white, false, true);
                var pivot = new GameObject("BladePivot").transform; pivot.SetParent(fan, false);
                pivot.localRotation = Quaternion.Euler(0, k * 120f, 0);
                blade.transform.SetParent(pivot, false);
            }
            // The spin rate is drawn per fan, between 420 and 640 degrees per second, so
            // neighbouring fans do not turn in step.
            fan.gameObject.AddComponent<Spinner>().degreesPerSecond = R(420f, 640f);
            var hum = new GameObject("FanHum"); hum.transform.SetParent(fan, false);
            // AddComponent returns the SoundZone, which is then fetched again by GetComponent for
            // the radius and volume settings.
            hum.AddComponent<SoundZone>().kind = SoundZone.Kind.FanHum; hum.GetComponent<SoundZone>().radius = 6f;
            hum.GetComponent<SoundZone>().volume = 0.25f;

            // tube light with a point light beside it
            var tube = MeshKit.Block(liveRoot, "TubeLight", new Vector3(1.2f, 0.05f, 0.05f), new Vector3(cx, 2.8f, F(-0.15f)), mats.tubeLight, false, false);
            var lamp = new GameObject("TubeLamp"); lamp.transform.SetParent(liveRoot, false);
            lamp.transform.localPosition = new Vector3(cx, 2.6f, F(-0.6f));
            var l = lamp.AddComponent<Light>();
            l.type = LightType.Point; l.range = 6f; l.color = new Color(1f, 0.95f, 0.85f); l.intensity = 2.5f;
            l.shadows = LightShadows.None;
            // The flicker component gets both the tube renderer and the point light; the faulty
            // flag is drawn here, so about 30% of shops get it set.
            var flick = tube.AddComponent<TubeFlicker>(); flick.tube = tube.GetComponent<Renderer>(); flick.lamp = l;
            flick.faulty = Chance(0.3f);

            if (Chance(0.4f))
            {
                var radio = new GameObject("ShopRadio"); radio.transform.SetParent(liveRoot, false);
                radio.transform.localPosition = new Vector3(cx, 1.4f, F(-0.5f));
                // The radio zone has a radius of 12, twice the fan hum's 6, so it carries into the
                // street.
                var z = radio.AddComponent<SoundZone>(); z.kind = SoundZone.Kind.Radio; z.radius = 12f; z.volume = 0.35f;
            }
        }

        /// <summary>
        /// The tarp hangs from a pivot under liveRoot so Sway can rock it, while the two support
        /// poles go under the house root and stay static.
        /// </summary>
        protected void Awning(Transform root, float cx, float sw, int side, System.Func<float, float> F)
        {
            var a = new GameObject("AwningPivot").transform; a.SetParent(liveRoot, false);
            a.localPosition = new Vector3(cx, 3f, F(0.05f));
            // The tilt sign follows the row so that the outer edge of the tarp dips toward the
            // road on both sides.
            a.localRotation = Quaternion.Euler(side < 0 ? 22f : -22f, 0, 0);
            // The local offset -side * 0.9 pushes the 1.8-deep tarp out from the pivot toward the
            // road, so its near edge meets the facade.
            MeshKit.Block(a, "Tarp", new Vector3(sw, 0.02f, 1.8f), new Vector3(0f, 0, -side * 0.9f),
                Chance(0.7f) ? mats.tarpBlue : mats.tarpOrange, false, true);
            var sway = a.gameObject.AddComponent<Sway>(); sway.amplitude = 1.5f; sway.speed = 0.9f;
            // The poles stand 0.1 inside each end of the shop front, at F(1.7) near the tarp's
            // outer edge, and rise 2.4 from the ground.
            foreach (float x in new[] { -sw / 2f + 0.1f, sw / 2f - 0.1f })
                MeshKit.Cyl(root, "AwningPole", 0.03f, 2.4f, new Vector3(cx + x, 0f, F(1.7f)), mats.bark, false);
        }

        /// <summary>
        /// The slab and rail are always built; the clothesline is built only when the later chance
        /// passes, so the draw count varies per balcony.
        /// </summary>
        protected void Balcony(Transform root, float cx, float floorY, float width, int side, System.Func<float, float> F, Material wall)
        {
            // The slab reaches 1.1 out from the facade, and the rail stands near its outer edge at
            // F(1.08).
            MeshKit.Block(root, "BalconySlab", new Vector3(width * 0.7f, 0.15f, 1.1f), new Vector3(cx, floorY, F(0.55f)), mats.concrete, false, true);
            MeshKit.Block(root, "BalconyRail", new Vector3(width * 0.7f, 0.9f, 0.06f), new Vector3(cx, floorY + 0.5f, F(1.08f)), Chance(0.5f) ? mats.metal : wall, false, true);
            if (!Chance(0.6f)) return;
            // a clothesline above it with a few things hanging (minimal cloth sim: a line of cards that sway)
            var a = new Vector3(cx - width * 0.32f, floorY + 2.2f, F(0.9f));
            var b = new Vector3(cx + width * 0.32f, floorY + 2.2f, F(0.9f));
            // The line is a Wire under staticRoot. The cloth pivots hang 0.08 below the straight
            // line between its ends and are not attached to the drawn curve.
            Wire(a, b, 0.12f, 0.01f);
            // Four cloths are placed at 15%, 38%, 61% and 84% of the line, which leaves a margin
            // at each end.
            for (int i = 0; i < 4; i++)
            {
                var hook = new GameObject("ClothPivot").transform; hook.SetParent(liveRoot, false);
                hook.localPosition = Vector3.Lerp(a, b, 0.15f + i * 0.23f) + Vector3.down * 0.08f;
                float h = R(0.5f, 0.9f);
                // The cloth block hangs its full height below the pivot, so swaying the pivot
                // swings it like a hanging card.
                MeshKit.Block(hook, "Cloth", new Vector3(0.5f, h, 0.01f), new Vector3(0, -h / 2f, 0), Pick(mats.goods), false, true);
                hook.gameObject.AddComponent<Sway>().amplitude = R(6f, 12f);
            }
        }

        /// <summary>
        /// Five vertical bars evenly spaced by w / 5 around x, plus one horizontal bar across the
        /// middle. With w = 1.5 the bars sit at offsets -0.6, -0.3, 0, 0.3 and 0.6.
        /// </summary>
        protected void Grill(Transform root, float x, float y, float z, float w, float h)
        {
            for (int i = -2; i <= 2; i++)
                MeshKit.Block(root, "GrillBar", new Vector3(0.03f, h, 0.03f), new Vector3(x + i * w / 5f, y, z), mats.metal, false, false);
            MeshKit.Block(root, "GrillBar", new Vector3(w, 0.03f, 0.03f), new Vector3(x, y, z), mats.metal, false, false);
        }

        /// <summary>Chasing LED ring around a sign, on a shared controller.</summary>
        protected void LedBorder(Transform parent, float cx, float cy, float z, float w, float h, float yaw)
        {
            // The LED list order is the order passed to LedChase: bottom then top for each column
            // from left to right, followed by left and right pairs up the sides.
            var leds = new List<Renderer>();
            int perSide = 18, perVert = 4;
            // The loop runs to perSide inclusive, so each horizontal edge gets 19 LEDs; the
            // corners belong to these rows.
            for (int i = 0; i <= perSide; i++)
            {
                foreach (float s in new float[] { -1, 1 })
                {
                    var l = MeshKit.Block(parent, "Led", Vector3.one * 0.05f, new Vector3(cx - w / 2 + i * w / perSide, cy + s * h / 2, z), mats.led, false, false);
                    leds.Add(l.GetComponent<Renderer>());
                }
            }
            // Starts at 1 and stops before perVert so the side LEDs skip the corners the rows
            // already cover, giving 3 per side and 44 LEDs in all.
            for (int i = 1; i < perVert; i++)
                foreach (float s in new float[] { -1, 1 })
                {
                    var l = MeshKit.Block(parent, "Led", Vector3.one * 0.05f, new Vector3(cx + s * w / 2, cy - h / 2 + i * h / perVert, z), mats.led, false, false);
                    leds.Add(l.GetComponent<Renderer>());
                }
            // The controller goes under the same parent as the LEDs, which is liveRoot from House.
            var chase = new GameObject("LedChase").AddComponent<LedChase>();
            chase.transform.SetParent(parent, false);
            chase.segments = leds.ToArray();
        }

        /// <summary>
        /// Places poles on the +Z side only, every 24 from streetStart + 4. With the defaults that
        /// gives x = -76, -52, -28, -4, 20, 44 and 68, so 7 poles and 6 spans.
        /// </summary>
        private void Poles()
        {
            var tops = new List<Vector3>();
            for (float x = streetStart + 4f; x < streetEnd + 20f; x += 24f)
            {
                // Poles stand 1.9 inside the facade line, between the drain and the road edge.
                float z = front - 1.9f, y = 8.5f;
                MeshKit.Cyl(staticRoot, "Pole", 0.12f, y, new Vector3(x, 0, z), mats.concrete, true);
                MeshKit.Block(staticRoot, "CrossArm", new Vector3(0.08f, 0.08f, 1.6f), new Vector3(x, y - 0.4f, z), mats.metal, false, true);
                MeshKit.Block(staticRoot, "JunctionBox", new Vector3(0.4f, 0.6f, 0.3f), new Vector3(x, y - 2.4f, z - 0.2f), mats.metal, false, true);
                // The recorded top is the cross arm height, 8.1, which anchors every wire that
                // leaves the pole.
                tops.Add(new Vector3(x, y - 0.4f, z));
            }
            // wires drape between poles, sagging in mid-span
            for (int i = 0; i < tops.Count - 1; i++)
            {
                // Five strands per span spread across the arm from z offset -0.7 to +0.7 in steps
                // of 0.35, each 0.18 lower than the one before, so they never coincide.
                for (int strand = 0; strand < 5; strand++)
                {
                    var a = tops[i] + new Vector3(0, -strand * 0.18f, -0.7f + strand * 0.35f);
                    var b = tops[i + 1] + new Vector3(0, -strand * 0.18f, -0.7f + strand * 0.35f);
                    Wire(a, b, R(0.5f, 1.1f), 0.015f);
                }
                // Three lower cables start 2.2 below the arm; at the far pole each drops a further
                // 0.1 per index, which gives them slightly different slopes.
                for (int s = 0; s < 3; s++)
                    Wire(tops[i] + Vector3.down * 2.2f, tops[i + 1] + Vector3.down * (2.2f + s * 0.1f), R(1f, 1.8f), 0.012f);
            }
            // service drops from a pole to the nearby houses
            foreach (var p in tops)
            {
                // Four drop attempts per pole. Any house whose facade centre is within 14 on X
                // qualifies, the same house may be picked more than once, and a pole with no such
                // house gets no drops.
                for (int d = 0; d < 4; d++)
                {
                    var near = houses.FindAll(hh => Mathf.Abs(hh.foot.x - p.x) < 14f);
                    if (near.Count == 0) continue;
                    var h = Pick(near);
                    // The attachment point is kept under 6.3 high even on tall houses, lands at
                    // least 0.5 from the house edges, and sits 0.05 toward the road from the
                    // facade.
                    var target = new Vector3(h.xStart + R(0.5f, h.width - 0.5f), Mathf.Min(h.top, 6.5f) - 0.2f, h.foot.z - h.side * 0.05f);
                    Wire(p + Vector3.down * 0.3f, target, R(0.4f, 1f), 0.01f);
                }
            }
        }

        /// <summary>
        /// Draws a hanging cable as a 16-point LineRenderer under staticRoot. The points are in
        /// local space, so the endpoints are street coordinates.
        /// </summary>
        protected void Wire(Vector3 a, Vector3 b, float sag, float width)
        {
            var go = new GameObject("Wire");
            go.transform.SetParent(staticRoot, false);
            var l = go.AddComponent<LineRenderer>();
            l.useWorldSpace = false;
            // Sixteen points sample t from 0 to 1 in steps of 1/15.
            l.positionCount = 16;
            l.widthMultiplier = width;
            l.sharedMaterial = mats.wire;
            l.shadowCastingMode = ShadowCastingMode.On;
            l.numCapVertices = 0;
            for (int i = 0; i < 16; i++)
            {
                float t = i / 15f;
                // The drop 4 * sag * t * (1 - t) is zero at both ends and largest at mid-span,
                // where t = 0.5 gives exactly sag; a sag of 1 lowers the middle by 1.
                l.SetPosition(i, Vector3.Lerp(a, b, t) + Vector3.down * sag * 4f * t * (1 - t));
            }
        }

        // ─── street props ────────────────────────────────────────────────────────

        private void StreetProps()
        {
            // The props sit at fixed positions, not random ones, though Peepal still draws from
            // the generator for its foliage. The stall at z = -5.3 and the cart at +4.9 stand in
            // the strip between road and facades.
            ChaiStall(new Vector3(-33f, 0, -5.3f));
            HandPump(new Vector3(30f, 0, -5.4f));
            LittiCart(new Vector3(-14f, 0, 4.9f));
            Peepal(new Vector3(43f, 0, -11f));

            // spatial sound beds
            var murmur = new GameObject("BazaarMurmur"); murmur.transform.SetParent(liveRoot, false);
            // The murmur zone's 45 radius covers most of the western half of the street from x =
            // -20.
            murmur.transform.localPosition = new Vector3(-20f, 1.5f, 0);
            var z = murmur.AddComponent<SoundZone>(); z.kind = SoundZone.Kind.BazaarMurmur; z.radius = 45f; z.volume = 0.5f;

            var pc = new GameObject("PressureCooker"); pc.transform.SetParent(liveRoot, false);
            pc.transform.localPosition = new Vector3(-6f, 5f, 9f);
            var szone = pc.AddComponent<SoundZone>(); szone.kind = SoundZone.Kind.PressureCooker; szone.radius = 22f; szone.volume = 0.35f;

            var bell = new GameObject("TempleBell"); bell.transform.SetParent(liveRoot, false);
            // The bell sound sits at the same X and Z as the peepal tree's root.
            bell.transform.localPosition = new Vector3(43f, 1.5f, -11f);
            var tz = bell.AddComponent<SoundZone>(); tz.kind = SoundZone.Kind.TempleBell; tz.radius = 25f; tz.volume = 0.4f;
        }

        /// <summary>A use point: what the player does there, what it costs and the line shown when done.</summary>
        protected Interactable Use(Transform parent, string name, Vector3 local, float yaw, string verb,
            int cost, int action, float duration, string message, float radius = 1.6f, GameObject show = null)
        {
            // Use puts the Interactable on a new child at the given local position and yaw, and
            // anchors it to that child's own transform.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            var it = go.AddComponent<Interactable>();
            // The values are copied into the component as given; cost, action id and duration are
            // not checked here.
            it.verb = verb; it.cost = cost; it.actionId = action; it.duration = duration; it.doneMessage = message;
            it.radius = radius; it.anchor = go.transform; it.showWhileUsing = show;
            return it;
        }

        /// <summary>
        /// Splits the pump across both roots at the same position p: the fixed body goes under
        /// staticRoot for batching, and the handle, water, sound, anchors and station component go
        /// under liveRoot.
        /// </summary>
        protected void HandPump(Vector3 p)
        {
            // A working hand pump: the handle, the jet, its sound and the anchors
            // live under the pump's own root; the fixed parts are scenery.
            const float spoutH = 1.04f;                 // spout height above the ground
            // The spout mouth is at x = 0.36, which is reused for the water stream, the water
            // sound, the glass spot and the drink anchor.
            const float spoutX = 0.36f;                 // how far out the spout's mouth sits

            var root = new GameObject("HandPump").transform;
            root.SetParent(liveRoot, false);
            root.localPosition = p;

            // the platform and pipe never move, so they go into the batched tree
            var body = new GameObject("Body").transform;
            body.SetParent(staticRoot, false);
            body.localPosition = p;

            // Falls back to another material from the set when no pump material is assigned.
            var steel = mats.pumpMetal ? mats.pumpMetal : mats.goods[3];

            // platform with a rim front and back
            MeshKit.Block(body, "Platform", new Vector3(1.5f, 0.14f, 1.5f), new Vector3(0, 0.07f, 0), mats.darkConcrete, true, true);
            MeshKit.Block(body, "PlatformRim", new Vector3(1.5f, 0.06f, 0.08f), new Vector3(0, 0.17f, 0.71f), mats.concrete, false, true);
            MeshKit.Block(body, "PlatformRim", new Vector3(1.5f, 0.06f, 0.08f), new Vector3(0, 0.17f, -0.71f), mats.concrete, false, true);

            // stand pipe from the base flange up through the chamber to the head
            MeshKit.Block(body, "Flange", new Vector3(0.3f, 0.04f, 0.3f), new Vector3(0, 0.16f, 0), steel, false, true);
            // The stand pipe rises 0.88 from the flange at 0.16, to 1.04, where the chamber
            // begins.
            MeshKit.Cyl(body, "StandPipe", 0.075f, 0.88f, new Vector3(0, 0.16f, 0), steel, true);
            MeshKit.Block(body, "WaterChamber", new Vector3(0.2f, 0.2f, 0.2f), new Vector3(0, 1.1f, 0), steel, false, true);
            MeshKit.Block(body, "Head", new Vector3(0.24f, 0.24f, 0.22f), new Vector3(-0.01f, 1.31f, 0), steel, false, true);
            MeshKit.Block(body, "Cap", new Vector3(0.3f, 0.04f, 0.26f), new Vector3(-0.01f, 1.45f, 0), steel, false, true);

            var fillY = 0.95f;                           // where the jet leaves the spout
            // the spout points out from the chamber, away from the handle
            var spout = MeshKit.Cyl(body, "Spout", 0.035f, 0.26f, new Vector3(0.1f, spoutH, 0), steel, false);
            // Rotated -90° about Z, then moved to x = 0.23 so the spout reaches from the chamber
            // out toward the mouth at 0.36.
            spout.transform.localRotation = Quaternion.Euler(0, 0, -90);
            spout.transform.localPosition = new Vector3(0.23f, spoutH, 0);
            // a short collar at the spout's mouth
            MeshKit.Cyl(body, "SpoutLip", 0.04f, 0.07f, new Vector3(spoutX, spoutH - 0.06f, 0), steel, false);

            // L-handle on a pivot above the head
            var pivot = new GameObject("HandlePivot").transform;
            pivot.SetParent(root, false);
            // The pivot sits above the head and on the side opposite the spout, so the 1-long
            // handle extends along -X from x = -0.13 to -1.13.
            pivot.localPosition = new Vector3(-0.13f, 1.38f, 0);
            MeshKit.Block(pivot, "Handle", new Vector3(1f, 0.045f, 0.05f), new Vector3(-0.5f, 0, 0), steel, false, true);
            // a sleeve over the outer end of the handle
            var gripSleeve = MeshKit.Cyl(pivot, "GripSleeve", 0.03f, 0.30f, new Vector3(-0.83f, 0f, 0), mats.tank, false);
            gripSleeve.transform.localRotation = Quaternion.Euler(0, 0, 90);
            gripSleeve.transform.localPosition = new Vector3(-0.83f, 0, 0);

            // hand targets on the handle, right inner and left outer
            var grip = new GameObject("GripRight").transform; grip.SetParent(pivot, false);
            // The right grip at -0.74 and the left grip at -0.96 both lie on the handle and the
            // sleeve, so rotating the pivot carries both hand targets with the handle.
            grip.localPosition = new Vector3(-0.74f, 0.02f, 0);
            var gripLeft = new GameObject("GripLeft").transform; gripLeft.SetParent(pivot, false);
            gripLeft.localPosition = new Vector3(-0.96f, 0.02f, 0);
            // The jet starts at y = 0.95 and falls 0.8, so the splash emitter sits at 0.95 - 0.8 +
            // 0.02 = 0.17, just above the 0.14 platform top.
            var water = WaterStream(root, new Vector3(spoutX, fillY, 0), 0.8f);
            // Built first and then deactivated, so the particle systems are fully set up and stay
            // hidden until the station turns the water on.
            water.SetActive(false);
            var waterSound = new GameObject("WaterSound"); waterSound.transform.SetParent(root, false);
            waterSound.transform.localPosition = new Vector3(0.36f, 0.4f, 0);
            var sz = waterSound.AddComponent<SoundZone>(); sz.kind = SoundZone.Kind.Water; sz.radius = 12f; sz.volume = 0.5f;
            // The sound zone does not play on start; the station receives the AudioSource found on
            // that object.
            sz.playOnStart = false;

            var station = root.gameObject.AddComponent<HandPumpStation>();
            station.handlePivot = pivot; station.grip = grip; station.gripLeft = gripLeft;
            station.water = water; station.waterSound = waterSound.GetComponent<AudioSource>();

            // where the user stands to pump, to drink and to fill the glass
            var pumpSpot = new GameObject("PumpAnchor").transform; pumpSpot.SetParent(root, false);
            // The pump anchor is on the handle side, 0.5 in front and 0.86 along -X, and keeps the
            // root's orientation.
            pumpSpot.localPosition = new Vector3(-0.86f, 0f, -0.5f);
            pumpSpot.localRotation = Quaternion.identity;
            var drink = new GameObject("DrinkAnchor"); drink.transform.SetParent(root, false);
            // The drink anchor stands 0.38 beyond the spout mouth and is turned -90° to face back
            // toward the spout.
            drink.transform.localPosition = new Vector3(spoutX + 0.38f, 0f, 0);
            drink.transform.localRotation = Quaternion.Euler(0, -90, 0);
            station.pumpAnchor = pumpSpot;
            station.drinkAnchor = drink.transform;

            var fill = new GameObject("FillAnchor"); fill.transform.SetParent(root, false);
            fill.transform.localPosition = new Vector3(0.62f, 0f, 0.32f);
            fill.transform.localRotation = Quaternion.Euler(0, -125, 0);
            station.fillAnchor = fill.transform;

            // the glass waits under the spout
            var glassSpot = new GameObject("GlassSpot"); glassSpot.transform.SetParent(root, false);
            // The glass spot at y = 0.82 is under the spout's X and below where the jet leaves at
            // 0.95.
            glassSpot.transform.localPosition = new Vector3(0.36f, 0.82f, 0.02f);
            station.glassSpot = glassSpot.transform;
            // Each pump creates its own glass, hidden until used, and the station keeps the
            // reference.
            station.glass = SteelGlass();
            // The use point is 0.6 along +Z, faces 180° back toward the pump, costs 0 and has a
            // radius of 2.
            Use(root, "HandPumpUse", new Vector3(0, 0, 0.6f), 180f, "Use hand pump", 0, 3, 0f, null, 2f);
        }

        /// <summary>A steel tumbler, hidden until it is used.</summary>
        protected GameObject SteelGlass()
        {
            // live, not staticRoot: this is picked up and set down by a hand
            var glass = new GameObject("SteelGlass");
            glass.transform.SetParent(liveRoot, false);
            // Both the body and the rim use the steel material when one is assigned, otherwise the
            // plain metal.
            MeshKit.Cyl(glass.transform, "Body", 0.034f, 0.105f, Vector3.zero, mats.steel ? mats.steel : mats.metal, false)
                .transform.localScale = new Vector3(0.068f, 0.0525f, 0.068f);
            // a lip at the rim makes the mouth read as an opening, not a band
            MeshKit.Cyl(glass.transform, "Rim", 0.036f, 0.006f, new Vector3(0, 0.1f, 0), mats.steel ? mats.steel : mats.metal, false);
            // The water disc sits at 0.085, below the rim at 0.1, so it shows as liquid inside the
            // mouth.
            MeshKit.Cyl(glass.transform, "Water", 0.031f, 0.004f, new Vector3(0, 0.085f, 0), mats.water, false);
            // Shadows are turned off on every renderer under the glass.
            foreach (var r in glass.GetComponentsInChildren<Renderer>()) r.shadowCastingMode = ShadowCastingMode.Off;
            // Returned inactive, so whoever holds the reference is responsible for showing it.
            glass.SetActive(false);
            return glass;
        }

        /// <summary>A plain wooden bench.</summary>
        protected void FlatBench(Transform parent, Vector3 pos, float yaw, float length, Material wood)
        {
            // Built in its own local frame, so yaw turns the whole bench and the length runs along
            // the bench's local X.
            var bench = new GameObject("FlatBench").transform;
            bench.SetParent(parent, false);
            bench.localPosition = pos;
            bench.localRotation = Quaternion.Euler(0, yaw, 0);
            // Only the seat uses the wood argument; the rails and legs always use mats.wood.
            MeshKit.Block(bench, "Seat", new Vector3(length, 0.06f, 0.36f), new Vector3(0, 0.44f, 0), wood, false, true);
            MeshKit.Block(bench, "Rail", new Vector3(length - 0.2f, 0.08f, 0.04f), new Vector3(0, 0.33f, 0.14f), mats.wood, false, true);
            MeshKit.Block(bench, "Rail", new Vector3(length - 0.2f, 0.08f, 0.04f), new Vector3(0, 0.33f, -0.14f), mats.wood, false, true);
            // four slim legs
            foreach (float lx in new[] { -length / 2f + 0.12f, length / 2f - 0.12f })
                foreach (float lz in new[] { -0.13f, 0.13f })
                    MeshKit.Block(bench, "Leg", new Vector3(0.06f, 0.41f, 0.06f), new Vector3(lx, 0.205f, lz), mats.wood, false, true);
            // The box covers the bench from the ground to the seat top at 0.47, over its full
            // length and depth.
            PropSet.FurnitureBox(bench, new Vector3(0, 0.235f, 0), new Vector3(length, 0.47f, 0.36f), true);
        }

        /// <summary>A thin falling stream of water with a splash where it lands; the stream
        /// and the splash each get their own particle system.</summary>
        protected GameObject WaterStream(Transform parent, Vector3 tip, float height)
        {
            var root = new GameObject("WaterStream");
            root.transform.SetParent(parent, false);
            root.transform.localPosition = tip;
            // Free-fall time from rest over height, t = sqrt(2h / g). For the pump's 0.8 that is
            // about 0.40 s.
            float fallTime = Mathf.Sqrt(2f * height / 9.81f);

            // Configures each system from a stopped, cleared state and starts it only after setup
            // has run. Its particles simulate in world space, so drops already emitted do not move
            // with the parent.
            ParticleSystem Emitter(string name, Vector3 local, System.Action<ParticleSystem> setup)
            {
                var go = new GameObject(name);
                go.transform.SetParent(root.transform, false);
                go.transform.localPosition = local;
                var ps = go.AddComponent<ParticleSystem>();
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var m = ps.main;
                m.playOnAwake = true;
                m.simulationSpace = ParticleSystemSimulationSpace.World;
                // 600 is well above what either system keeps alive: about 260 × 0.40 ≈ 105 stream
                // drops, and at most 120 × 0.35 = 42 splash drops.
                m.maxParticles = 600;
                var psr = go.GetComponent<ParticleSystemRenderer>();
                psr.sharedMaterial = mats.waterParticle;
                psr.shadowCastingMode = ShadowCastingMode.Off;
                setup(ps);
                ps.Play();
                return ps;
            }

            // the jet: a tight cone at the mouth, each drop living exactly the
            // time the fall takes
            Emitter("Stream", Vector3.zero, ps =>
            {
                var m = ps.main;
                m.startSpeed = 0.35f;
                m.gravityModifier = 1f;
                // The lifetime equals the fall time, so drops die close to the splash height. The
                // small start speed makes each one travel slightly farther than the height.
                m.startLifetime = fallTime;
                m.startSize = new ParticleSystem.MinMaxCurve(0.025f, 0.045f);
                var em = ps.emission;
                em.rateOverTime = 260f;
                var sh = ps.shape;
                sh.shapeType = ParticleSystemShapeType.Cone;
                sh.angle = 3f;
                sh.radius = 0.008f;
                // the cone emits along its local +Z; tip it over so it points down
                ps.transform.localRotation = Quaternion.Euler(90, 0, 0);

                // Stretched along its velocity so it renders as a thread instead of a
                // bobbing square.
                var psr = ps.GetComponent<ParticleSystemRenderer>();
                psr.renderMode = ParticleSystemRenderMode.Stretch;
                // velocityScale stretches each particle in proportion to its speed, so drops
                // lengthen as gravity speeds them up.
                psr.velocityScale = 0.06f;
                psr.lengthScale = 1.5f;
            });

            // the splash where the stream lands
            Emitter("Splash", new Vector3(0, -height + 0.02f, 0), ps =>
            {
                var m = ps.main;
                m.startSpeed = new ParticleSystem.MinMaxCurve(0.4f, 1.1f);
                m.gravityModifier = 1f;
                // The short lifetimes of 0.15 to 0.35 s keep the splash drops in a small crown
                // around the landing point.
                m.startLifetime = new ParticleSystem.MinMaxCurve(0.15f, 0.35f);
                m.startSize = new ParticleSystem.MinMaxCurve(0.015f, 0.035f);
                var em = ps.emission;
                em.rateOverTime = 120f;
                var sh = ps.shape;
                sh.shapeType = ParticleSystemShapeType.Hemisphere;
                sh.radius = 0.03f;

                // turn the hemisphere so the drops kick upward
                ps.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            });
            // The caller gets the shared root and can turn both emitters on or off together.
            return root;
        }

        /// <summary>
        /// The cart body, coals and litti are static under staticRoot. The coal light, fire sound
        /// and hand prop go under liveRoot at the same offsets from p, since the two roots share an
        /// origin.
        /// </summary>
        protected void LittiCart(Vector3 p)
        {
            var root = new GameObject("LittiCartProp").transform; root.SetParent(staticRoot, false);
            root.localPosition = p;
            MeshKit.Block(root, "Cart", new Vector3(1.9f, 0.75f, 0.9f), new Vector3(0, 0.75f, 0), mats.wood, true, true);
            // The wheels are rotated 90° on X to stand upright and sit on the -Z side of the cart.
            foreach (float x in new[] { -0.7f, 0.7f })
                MeshKit.Cyl(root, "Wheel", 0.35f, 0.08f, new Vector3(x, 0.35f, -0.5f), mats.metal, false)
                    .transform.localRotation = Quaternion.Euler(90, 0, 0);
            // angithi with glowing coals inside
            MeshKit.Cyl(root, "Angithi", 0.32f, 0.22f, new Vector3(-0.45f, 1.12f, 0), mats.metal, false);
            MeshKit.Cyl(root, "Coals", 0.28f, 0.03f, new Vector3(-0.45f, 1.33f, 0), mats.coals, false);
            var glow = new GameObject("CoalGlow").AddComponent<Light>();
            glow.transform.SetParent(liveRoot, false);
            // The glow sits 0.27 above the coals at the angithi's X, so it lights the coal surface
            // from above.
            glow.transform.localPosition = p + new Vector3(-0.45f, 1.6f, 0);
            glow.type = LightType.Point; glow.color = new Color(1f, 0.5f, 0.2f);
            glow.range = 3.5f; glow.intensity = 3f; glow.shadows = LightShadows.None;
            // litti on the coals and on the tray, chokha bowl beside
            for (int i = 0; i < 5; i++)
                MeshKit.Part(root, "Litti", MeshKit.Sphere(), mats.bark,
                    new Vector3(-0.6f + (i % 3) * 0.12f, 1.4f, -0.08f + (i / 3) * 0.14f), Vector3.one * 0.09f, false, true);
            MeshKit.Cyl(root, "Tray", 0.3f, 0.03f, new Vector3(0.45f, 1.13f, 0f), mats.metal, false);
            // Six litti on the tray form two rows of three.
            for (int i = 0; i < 6; i++)
                MeshKit.Part(root, "Litti", MeshKit.Sphere(), mats.bark,
                    new Vector3(0.35f + (i % 3) * 0.1f, 1.19f, -0.08f + (i / 3) * 0.14f), Vector3.one * 0.085f, false, true);
            MeshKit.Cyl(root, "ChokhaBowl", 0.11f, 0.07f, new Vector3(0.75f, 1.13f, 0.2f), mats.goods[7], false);
            // sign on poles
            foreach (float x in new[] { -0.85f, 0.85f })
                MeshKit.Cyl(root, "SignPole", 0.02f, 1.2f, new Vector3(x, 1.12f, -0.4f), mats.metal, false);
            // The sign is looked up by a substring of its material name; when none matches, only
            // the poles are built.
            var lsign = System.Array.Find(mats.signs, m => m.name.Contains("litti"));
            if (lsign) MeshKit.Part(root, "LittiSign", Quad(), lsign, new Vector3(0, 2.15f, -0.38f), new Vector3(1.8f, 0.34f, 1f), false, false);
            var fire = new GameObject("LittiSmoke"); fire.transform.SetParent(liveRoot, false);
            fire.transform.localPosition = p + Vector3.up;
            var sz = fire.AddComponent<SoundZone>(); sz.kind = SoundZone.Kind.Fire; sz.radius = 8f; sz.volume = 0.3f;
            // The held litti starts hidden at the origin, and the Use component receives it as
            // handProp.
            var hand = MeshKit.Part(liveRoot, "LittiInHand", MeshKit.Sphere(), mats.bark, Vector3.zero, Vector3.one * 0.07f, false, false);
            hand.SetActive(false);
            // The use point is 1.05 in front of the cart on -Z with a cost of 20; the message
            // string is passed through unchanged.
            var t = Use(root, "LittiCart", new Vector3(0, 0, -1.05f), 0, "Buy litti chokha", 20, 2, 5f,
                "Wah! Litti chokha, ekdam garam.", 1.9f);
            t.handProp = hand; t.handPropHeight = 0.07f;
        }

        protected void ChaiStall(Vector3 p)
        {
            // Like the other props, the stall splits across the roots: the furniture is static,
            // while the chaiwala and the use points are placed at positions computed from p.
            var root = new GameObject("ChaiStall").transform; root.SetParent(staticRoot, false);
            root.localPosition = p;
            // timber stall, raised counter, stove and pots, tarp under a bamboo frame
            var wood = props && props.planks ? props.planks : mats.wood;
            MeshKit.Block(root, "Counter", new Vector3(1.8f, 0.06f, 0.8f), new Vector3(0, 0.92f, 0), wood, false, true);
            // The collision box spans from the ground to the counter height of 0.95 over the full
            // 1.8 by 0.8 footprint, and is placed separately from the thin counter slab above it.
            PropSet.FurnitureBox(root, new Vector3(0, 0.95f / 2f, 0), new Vector3(1.8f, 0.95f, 0.8f), false);
            MeshKit.Block(root, "Front", new Vector3(1.8f, 0.7f, 0.04f), new Vector3(0, 0.55f, 0.38f), wood, false, true);
            MeshKit.Block(root, "Shelf", new Vector3(1.7f, 0.04f, 0.7f), new Vector3(0, 0.30f, 0), wood, false, true);
            foreach (var c in new[] { new Vector2(0.85f, 0.36f), new Vector2(-0.85f, 0.36f), new Vector2(0.85f, -0.36f), new Vector2(-0.85f, -0.36f) })
                MeshKit.Block(root, "Leg", new Vector3(0.05f, 0.92f, 0.05f), new Vector3(c.x, 0.46f, c.y), mats.wood, false, true);
            // bamboo uprights holding the tarp
            foreach (var c in new[] { new Vector2(1, 0.6f), new Vector2(-1, 0.6f), new Vector2(1, -0.6f), new Vector2(-1, -0.6f) })
                MeshKit.Cyl(root, "Bamboo", 0.035f, 2.35f, new Vector3(c.x, 0, c.y), mats.bark, false);
            MeshKit.Block(root, "Tarp", new Vector3(2.3f, 0.02f, 1.6f), new Vector3(0, 2.35f, 0), mats.tarpOrange, false, true)
                .transform.localRotation = Quaternion.Euler(-6, 0, 0);
            MeshKit.Block(root, "Stove", new Vector3(0.36f, 0.08f, 0.3f), new Vector3(-0.45f, 0.99f, -0.05f), mats.metal, false, true);
            // props?. passes null when no prop set is assigned, and PropSet.Place receives that
            // null.
            PropSet.Place(props?.enamelPot, root, new Vector3(-0.45f, 1.03f, -0.05f), 20f, 0.20f, false);
            PropSet.Place(props?.brassPot, root, new Vector3(0.05f, 0.95f, -0.15f), 0f, 0.22f, false);
            // glasses stacked in a pyramid on the counter
            int glassIndex = 0;
            // The tiers hold 4, 3 and 2 pots, nine in all. The (3 - tier) * 0.5 term centres each
            // row on x = 0.45, and every pot gets a further 37° of yaw so the stack does not look
            // uniform.
            for (int tier = 0; tier < 3; tier++)
                for (int i = 0; i < 4 - tier; i++)
                    PropSet.Place(props?.clayPot, root,
                        new Vector3(0.45f + (i - (3 - tier) * 0.5f) * 0.085f, 0.95f + tier * 0.075f, 0.12f), glassIndex++ * 37f, 0.075f, false);
            PropSet.Place(props?.basket, root, new Vector3(0.62f, 0.95f, -0.2f), 15f, 0.16f, false);
            // behind the counter the chaiwala has LPG, water cans and crates; a bench and chairs in front
            PropSet.Place(props?.lpgTank, root, new Vector3(-0.55f, 0.32f, -0.05f), 0f, 0.50f, false);
            PropSet.Place(props?.jerrycan, root, new Vector3(1.25f, 0, -0.35f), 70f, 0.42f, true);
            PropSet.Place(props?.plasticCrate, root, new Vector3(-1.3f, 0, -0.3f), 10f, 0.30f, true);
            PropSet.Place(props?.woodenCrate, root, new Vector3(-1.3f, 0.30f, -0.3f), -5f, 0.28f, false);
            // The bench stands 2.4 in front of the counter on +Z and is turned 90°, so its length
            // runs along Z.
            FlatBench(root, new Vector3(-1.4f, 0, 2.4f), 90f, 1.8f, wood);
            // two sit points on the bench
            Use(root, "Bench", new Vector3(-1.4f, 0, 1.95f), 90f, "Sit on the bench", 0, 4, 0f, null, 1.2f);
            Use(root, "Bench", new Vector3(-1.4f, 0, 2.85f), 90f, "Sit on the bench", 0, 4, 0f, null, 1.2f);
            // two cheap customer chairs, each a sit point facing the stall
            foreach (float cz in new[] { 2f, 2.85f })
            {
                var chairPos = new Vector3(1.35f, 0, cz);
                // The chair at z = 2 gets a yaw of -82° and the one at 2.85 gets -98°, so each is
                // angled slightly toward the stall's centre.
                float chairYaw = -90f + (cz < 2.4f ? 8f : -8f);
                var chair = PropSet.Place(props?.monoblocChair, root, chairPos, chairYaw, 0.82f, true);
                // A sit point is created only when the chair prefab was actually placed, so a
                // missing prefab leaves no seat to use.
                if (chair)
                {
                    var seat = Use(root, "Chair", chairPos, chairYaw, "Sit", 0, 4, 0f, null, 1.1f);
                    // FaceSeat is given the world position and forward of the new sit point.
                    PropSet.FaceSeat(chair, seat.transform.position, seat.transform.forward);
                }
            }
            // the chaiwala behind the counter
            Npc vendor = null;
            // The vendor is created only when a model is assigned; otherwise it stays null, and
            // the chai use point gets a null vendor.
            if (props && props.chaiwalaModel)
            {
                var spot = new GameObject("Chaiwala").transform; spot.SetParent(liveRoot, false);
                spot.localPosition = p + new Vector3(0.1f, 0, -0.75f);  // behind the counter
                // The model is instantiated under the spot, so the Npc component on the spot moves
                // and rotates it as a whole.
                var body = Object.Instantiate(props.chaiwalaModel, spot);
                var animator = body.GetComponent<Animator>();
                // An Animator is added when the model lacks one, so the controller can always be
                // assigned; root motion is off, which leaves placement to the spot transform.
                if (!animator) animator = body.AddComponent<Animator>();
                animator.runtimeAnimatorController = props.npcController;
                animator.applyRootMotion = false;
                // The stand-in model arrives untextured; give its materials the
                // stand-in textures and tints.
                if (props.chaiwalaIsStandIn)
                    foreach (var r in body.GetComponentsInChildren<Renderer>())
                        foreach (var m in r.materials)
                        {
                            string n = m.name.ToLowerInvariant();
                            // Textures are picked by substring of the lower-cased material name,
                            // and a name matching none of them gets no texture.
                            var tex = n.Contains("top") ? props.standInTop
                                    : n.Contains("bottom") ? props.standInBottom
                                    : n.Contains("body") ? props.standInBody : null;
                            if (tex) m.SetTexture("_BaseMap", tex);
                            // The colour checks test for hair before body, and the texture choice
                            // has no hair entry, so a hair material is only tinted.
                            if (n.Contains("top")) m.SetColor("_BaseColor", new Color(0.92f, 0.90f, 0.82f));          // kurta
                            else if (n.Contains("bottom")) m.SetColor("_BaseColor", new Color(0.35f, 0.25f, 0.18f));    // trousers
                            else if (n.Contains("hair")) m.SetColor("_BaseColor", new Color(0.32f, 0.30f, 0.28f));
                            else if (n.Contains("body")) m.SetColor("_BaseColor", new Color(0.62f, 0.45f, 0.34f));
                        }
                vendor = spot.gameObject.AddComponent<Npc>();
                vendor.animator = animator; vendor.targetHeight = 1.63f;
                vendor.lines = new[] { "Chaiwala: Ka ho, ek garam chai?", "Chaiwala: Le lijiye bhaiya, kadak chai!",
                    "Chaiwala: Adrak wala hai, pi ke dekhiye." };
            }

            // The chai use point is 0.95 in front on +Z, faces 180° back toward the counter and
            // costs 10.
            var t = Use(root, "ChaiCart", new Vector3(0.25f, 0, 0.95f), 180f, "Buy chai", 10, 2, 5f, "Garam chai! Mood fresh.", 1.8f);
            // The hand prop is a pot prefab from the set, which is null when no set is assigned.
            t.handProp = props ? props.clayPot : null; t.handPropHeight = 0.09f;
            t.vendor = vendor;
        }

        /// <summary>
        /// Static tree whose foliage positions and sizes come from the generator, so it also shifts
        /// with any change in earlier draws.
        /// </summary>
        protected void Peepal(Vector3 p)
        {
            var root = new GameObject("Peepal").transform; root.SetParent(staticRoot, false);
            root.localPosition = p;
            MeshKit.Cyl(root, "Chabutra", 2.8f, 0.6f, Vector3.zero, mats.concrete, true);
            // The sit point is just outside the platform's 2.8 radius, at x = -2.95, and its yaw
            // of -80° faces roughly back toward the tree.
            Use(root, "Chabutra", new Vector3(-2.95f, 0.15f, 0.6f), -80f, "Sit on the chabutra", 0, 4, 0f, null, 1.6f);
            MeshKit.Cyl(root, "Trunk", 0.7f, 6f, new Vector3(0, 0.6f, 0), mats.bark, true);
            // Twenty-two foliage spheres, each scaled to 75% of its radius vertically, fill a
            // canopy between 6.5 and 10 high.
            for (int c = 0; c < 22; c++)
            {
                float r = R(2.6f, 4.4f);
                MeshKit.Part(root, "Foliage", MeshKit.Sphere(), Pick(mats.leaves),
                    new Vector3(R(-4f, 4f), R(6.5f, 10f), R(-4f, 4f)), new Vector3(r, r * 0.75f, r), false, true);
            }
        }

        /// <summary>
        /// Static, so one cached quad mesh is shared by every instance of this class and its
        /// subclasses.
        /// </summary>
        private static Mesh quad;
        protected static Mesh Quad()
        {
            if (quad) return quad;
            // A temporary primitive supplies its shared mesh and is then destroyed at once; the
            // cached mesh stays usable after the object is gone.
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            quad = go.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(go);
            return quad;
        }
    }
}
