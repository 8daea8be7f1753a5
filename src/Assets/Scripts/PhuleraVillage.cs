/*
 * Builds the Phulerā village scene in one of two modes chosen by the gallery flag. One mode is a
 * gallery that lines each landmark up along a walkway with a map marker; the other is the real
 * layout of highway, roads, landmarks, houses, fields and vegetation. In the real layout the road
 * polylines are collected and paved first. Landmarks are then built through Placed, which runs
 * each builder inside a rotated frame and records a padded footprint. House placement and part of
 * the vegetation later test candidates against those roads and footprints. Shared mutable state
 * (roads, footprints, houseParent, suppressReserve and the swapped staticRoot and liveRoot) makes
 * this call order matter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bihar
{
    /// <summary>Phulerā village: the real layout, or a gallery of its landmarks in a row.</summary>
    public class PhuleraVillage : BiharStreet
    {
        /// <summary>
        /// Public starting positions. Spawn lies a few metres from the bus stop landmark placed at
        /// (28.5, 7.8). GallerySpawn sits near the west end of the gallery walkway, which spans x
        /// −20 to 280 around z 4. Both are 0.1 above the ground top at y 0.
        /// </summary>
        public static readonly Vector3 Spawn = new Vector3(26.5f, 0.1f, 5);
        public static readonly Vector3 GallerySpawn = new Vector3(-10f, 0.1f, 2);
        /// <summary>
        /// Selects the mode: Build and AfterBuild both branch on it, so it has to be set before
        /// building starts and left unchanged until AfterBuild has run.
        /// </summary>
        public bool gallery;
        public const float SpawnYaw = -40f;

        /// <summary>
        /// Half-width of a 3.2 m lane. LaneCluster lays lanes this wide, LaneHouse falls back to it
        /// when no half-width is passed, and the Pradhan gali road uses it as its half.
        /// </summary>
        const float LaneHalf = 1.6f;
        /// <summary>
        /// x of the main lane in LaneCluster, whose 3.2 m strip covers x 6.9 to 10.1.
        /// </summary>
        const float MainLaneX = 8.5f;

        /// <summary>
        /// When set, LaneHouse parents new houses under this transform, so their coordinates are
        /// read in its frame. HousesAlong and Infill set it around each call and reset it to null
        /// afterwards, and BuildGallery clears it before its row of lane houses.
        /// </summary>
        Transform houseParent;
        /// <summary>
        /// True while Placed runs a landmark builder, so Reserve calls made from inside that
        /// builder add nothing; Placed records its own rotated, padded footprint instead.
        /// </summary>
        bool suppressReserve;
        /// <summary>
        /// Tallies from house placement. placed counts houses from both HousesAlong and Infill,
        /// while the three rejection counters are bumped only in HousesAlong; all four are printed
        /// together in the BuildRealLayout log line.
        /// </summary>
        int placed, rejGap, rejOverlap, rejRoad;

        /// <summary>
        /// All roads and paths of the real layout, in the order added. Pave, OnAnyRoad,
        /// HousesAlong, Infill and LaneWires iterate over it, and HighwayPoles and LayoutVegetation
        /// take roads[0], the village road, by index.
        /// </summary>
        readonly List<Road> roads = new List<Road>();
        /// <summary>
        /// Reserved ground as four-corner XZ quads in winding order, as Overlap expects: landmark
        /// footprints from Placed and Reserve, then each accepted house quad. Later houses and
        /// vegetation test against everything placed before them.
        /// </summary>
        readonly List<Vector2[]> footprints = new List<Vector2[]>();
        /// <summary>
        /// Frond meshes keyed by rounded length and droop. Being static, they are shared by the
        /// palms of every instance, and nothing here removes entries.
        /// </summary>
        static readonly Dictionary<int, Mesh> frondCache = new Dictionary<int, Mesh>();
        /// <summary>
        /// z positions of the three lanes that LaneCluster builds and wires.
        /// </summary>
        static readonly float[] LaneZ = { 52f, 70f, 88f };

        /// <summary>
        /// One paved polyline of the real layout.
        /// </summary>
        struct Road
        {
            /// <summary>
            /// Polyline in XZ: each Vector2 holds world x in x and world z in y, converted back
            /// through V.
            /// </summary>
            public Vector2[] pts;
            /// <summary>
            /// Half of the paved width. It is also the clearance OnAnyRoad tests against and the
            /// facade setback HousesAlong uses.
            /// </summary>
            public float half;
            public Material mat;
            /// <summary>
            /// Only roads with this flag get houses in HousesAlong and wires in LaneWires; paths
            /// without it still keep houses off through OnAnyRoad.
            /// </summary>
            public bool houses;
            public string name;
        }

        /// <summary>
        /// Gallery mode builds only the landmark row; otherwise the full layout is built.
        /// </summary>
        protected override void Build()
        {
            if (gallery) { BuildGallery(); return; }
            BuildRealLayout();
        }

        /// <summary>
        /// Second stage after Build. Gallery mode only bounds the landmark row with a map edge. The
        /// real layout adds the scene link at the highway's +x end, the arrival point from there,
        /// two highway signs facing opposite ways and a larger map edge.
        /// </summary>
        protected override void AfterBuild()
        {
            // The gallery bounds cover x −20 to 285 and z −12 to 48, around the walkway and the
            // item row north of it.
            if (gallery)
                MapEdge.Build(liveRoot, Rect.MinMaxRect(-20, -12, 285, 48), 40f);
            else
            {
                // Link volume at x 240, a little beyond the highway sign at x 222 that names
                // Fakauli Bazaar.
                SceneLink.Create(liveRoot, new Vector3(240, 1, 0), new Vector3(3, 4, 14), "FakauliBazaar", "Arrival_fromPhulera", "Fakauli Bazaar ki taraf...");
                // Arrival point at (230, −2), 10 m short of the link volume toward −x.
                SceneLink.Arrival(liveRoot, "Arrival_fromBazaar", new Vector3(230, 0.1f, -2), -90);
                HighwaySign(new Vector3(222, 0, -7.6f), 90, "highway_fakauli");          // ← Fakauli Bazaar
                HighwaySign(new Vector3(-30, 0, 7.6f), -90, "highway_phulera");          // ← Phulerā Gaon
                // Bounds for the real layout, from x −140 to 245 and z −25 to 315, taking in the
                // village lanes, most fields and the link at x 240.
                MapEdge.Build(liveRoot, Rect.MinMaxRect(-140, -25, 245, 315), 40f);
            }
        }

        /// <summary>
        /// Builds a sign in the static root at p, turned by yaw. The board is always built, but the
        /// printed face is added only when Sign finds a matching material, so a missing texture
        /// leaves a blank board.
        /// </summary>
        void HighwaySign(Vector3 p, float yaw, string sign)
        {
            var root = new GameObject("HighwaySign").transform;
            root.SetParent(staticRoot, false);
            root.localPosition = p;
            root.localRotation = Quaternion.Euler(0, yaw, 0);
            // Two poles 2 m apart, under the ends of the 2.3 m board.
            foreach (float dx in new[] { -1f, 1f })
                MeshKit.Cyl(root, "Pole", 0.05f, 3f, new Vector3(dx, 0, 0), mats.metal, false);
            MeshKit.Block(root, "Board", new Vector3(2.3f, 1.1f, 0.05f), new Vector3(0, 2.5f, 0.03f), mats.goods[3], false);
            var m = Sign(sign);
            // The face quad sits at z −0.01, just in front of the board's front face at 0.005, so
            // the two surfaces do not coincide.
            if (m) MeshKit.Part(root, sign, Quad(), m, new Vector3(0, 2.5f, -0.01f), new Vector3(2.25f, 1.05f, 1), false, false);
        }

        /// <summary>
        /// Returns the first material in mats.villageSigns whose name contains the given text, a
        /// case-sensitive substring match. A null array is treated as empty and null entries are
        /// skipped. Null comes back when nothing matches, and callers test for that before use.
        /// </summary>
        Material Sign(string name) => System.Array.Find(mats.villageSigns ?? new Material[0], m => m && m.name.Contains(name));

        /// <summary>
        /// Builds a textured sign quad of the given size on the parent, or returns null and builds
        /// nothing when no sign material matches.
        /// </summary>
        GameObject Panel(Transform parent, string sign, Vector3 center, float width, float height)
        {
            var m = Sign(sign);
            return m ? MeshKit.Part(parent, sign, Quad(), m, center, new Vector3(width, height, 1), false, false) : null;
        }

        /// <summary>
        /// Ground layout around the origin: a 700 m ground slab whose top is at y 0, a concrete
        /// road strip and three mud paths.
        /// </summary>
        void Ground()
        {
            MeshKit.Block(staticRoot, "Ground", new Vector3(700, .2f, 700), new Vector3(0, -.1f, 0), mats.villageGround ? mats.villageGround : mats.ground, true, false);
            var mud = mats.mud ? mats.mud : mats.ground;
            // 3.2 m CC road running along x at z −15, 160 m long.
            MeshKit.Block(staticRoot, "CCRoad", new Vector3(160, .06f, 3.2f), new Vector3(0, .03f, -15), mats.darkConcrete, false, false);
            // Kachcha paths — beaten mud.
            MeshKit.Block(staticRoot, "KachchaPath", new Vector3(3.5f, .03f, 60), new Vector3(8.5f, .015f, 30), mud, false, false);
            MeshKit.Block(staticRoot, "KachchaPath", new Vector3(55, .03f, 3), new Vector3(-28, .015f, 34), mud, false, false);
            MeshKit.Block(staticRoot, "KachchaPath", new Vector3(3, .03f, 40), new Vector3(-12, .015f, -36), mud, false, false);
        }

        /// <summary>Panchayat office: main block and annex with flat roofs, fascia bands, a low dado, chajjas, painted pillars, sign panels, a notice board with paper slips, and a forecourt with a bench.</summary>
        void PanchayatOffice(Vector3 o)
        {
            // The office is built in its own transform at o. The main block's front face is at z 0
            // and the annex's at 0.8, so the facade details below sit at z −0.03 and 0.77, just in
            // front of those faces.
            var g = new GameObject("PanchayatOffice").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = o;
            // Each material falls back to a stock one when the themed slot is empty; the whole
            // class follows this pattern.
            var white = mats.panchayatWall ? mats.panchayatWall : mats.plaster[2];
            var mustard = mats.maroonTrim ? mats.maroonTrim : mats.goods[0];
            // The main block is 8 × 6 and 4 tall, centred at x 3; the lower annex sits beside it
            // at x −3.75, pushed 0.3 back, so the two roof lines step.
            MeshKit.Block(g, "MainBlock", new Vector3(8, 4, 6), new Vector3(3, 2, 3), white);
            MeshKit.Block(g, "Annex", new Vector3(5.5f, 3.4f, 5), new Vector3(-3.75f, 1.7f, 3.3f), white);
            MeshKit.Block(g, "Dado", new Vector3(8.02f, 0.28f, 6.02f), new Vector3(3, 0.14f, 3), mats.darkConcrete, false);      // low dado
            MeshKit.Block(g, "DadoAnnex", new Vector3(5.52f, 0.28f, 5.02f), new Vector3(-3.75f, 0.14f, 3.3f), mats.darkConcrete, false);
            // Flat roofs with a fascia band.
            MeshKit.Block(g, "RoofMain", new Vector3(8.7f, .16f, 6.7f), new Vector3(3, 4.08f, 3), mats.concrete, false);
            MeshKit.Block(g, "FasciaMain", new Vector3(8.7f, 0.22f, .06f), new Vector3(3, 4.08f, -0.36f), mustard, false);
            MeshKit.Block(g, "RoofAnnex", new Vector3(6.1f, .15f, 5.7f), new Vector3(-3.75f, 3.48f, 3.3f), mats.concrete, false);
            MeshKit.Block(g, "FasciaAnnex", new Vector3(6.1f, 0.2f, .06f), new Vector3(-3.75f, 3.48f, .44f), mustard, false);
            MeshKit.Block(g, "ChajjaMain", new Vector3(9.4f, .1f, .85f), new Vector3(3.4f, 2.72f, -.42f), mats.concrete, false);   // shade concrete
            MeshKit.Block(g, "ChajjaMainEdge", new Vector3(9.4f, 0.14f, .05f), new Vector3(3.4f, 2.72f, -.85f), mustard, false);
            MeshKit.Block(g, "ChajjaAnnex", new Vector3(5.9f, .08f, .65f), new Vector3(-3.75f, 2.4f, -.02f), mats.concrete, false);
            MeshKit.Block(g, "ChajjaAnnexEdge", new Vector3(5.9f, 0.12f, .05f), new Vector3(-3.75f, 2.4f, -.36f), mustard, false); // mustard edge strip
            // Pillars left of x −2 belong to the annex and sit at its front (z 0.65); the other
            // two stand at the main block front. Each is h tall with its centre at h/2, so all
            // stand on the ground.
            foreach (var (x, h) in new[] { (7f, 4f), (-1f, 4f), (-6.5f, 3.4f) })                      // painted pillars
                MeshKit.Block(g, "Pillar", new Vector3(0.36f, h, 0.36f), new Vector3(x, h / 2f, x < -2f ? 0.65f : -0.06f), mustard, false);
            // Common facade plane for the main block; signs, door and notice board share it, and
            // small extra offsets layer the pieces in front of each other.
            float z = -0.03f;
            Panel(g, "panchayat_main", new Vector3(1.55f, 3.33f, z), 4.3f, 1.17f);     // "लाभार्थी सुनवाई"
            MeshKit.Block(g, "Ventilator", new Vector3(0.75f, 0.32f, .05f), new Vector3(4.15f, 3.55f, z), mats.metal, false);
            Panel(g, "panchayat_notice", new Vector3(4.15f, 3.05f, z - .005f), 0.7f, 0.48f); // "नोटिस बोर्ड"
            Panel(g, "panchayat_registrar", new Vector3(5.75f, 3.33f, z), 2.3f, 0.91f);       // "पंजीयन पदाधिकारी"
            MeshKit.Block(g, "DoorFrame", new Vector3(1.45f, 2.35f, 0.06f), new Vector3(0.35f, 1.3f, z), mats.wood, false);
            MeshKit.Block(g, "Door", new Vector3(1.3f, 2.22f, 0.07f), new Vector3(0.35f, 1.27f, z - .01f), mats.interior, false);
            MeshKit.Block(g, "DoorSplit", new Vector3(.03f, 2.2f, .08f), new Vector3(0.35f, 1.27f, z - .02f), mats.wood, false);    // split
            Panel(g, "panchayat_slogan", new Vector3(2.75f, 2.25f, z), 1.45f, 0.38f);            // "यहाँ की समस्या, यहीं होगी हल"
            MeshKit.Block(g, "Poster", new Vector3(.62f, .48f, .01f), new Vector3(2.75f, 1.72f, z), mats.white, false);
            Panel(g, "panchayat_swachhta", new Vector3(2.85f, .95f, z), 2.55f, 0.88f);           // "हमारा लक्ष्य, स्वच्छ पंचायत"
            MeshKit.Block(g, "NoticeBoard", new Vector3(1.75f, 2.2f, .05f), new Vector3(5.7f, 1.35f, z), mats.tank, false);
            // Nine slips in a 3×3 grid. i % 3 gives the column (0.55 m apart from x 5.1) and i / 3
            // the row (0.42 m apart, down from y 2.15), so the slips stay within the notice board,
            // which is centred at x 5.7 and 1.75 wide.
            for (int i = 0; i < 9; i++)     // slips stapled to the panchayat board
                MeshKit.Block(g, "Paper", new Vector3(
                        R(0.22f, 0.34f), R(0.28f, 0.4f), 0.01f),
                    new Vector3(5.1f + (i % 3) * 0.55f + R(-.06f, .06f), 2.15f - (i / 3) * .42f, z - .03f),
                    mats.white, false);
            float zPara = 0.77f;                                                                  // side annex, own roof line
            Panel(g, "panchayat_jansunwai", new Vector3(-5.35f, 1.65f, zPara), 1.3f, 0.75f);        // जनसुनवाई
            MeshKit.Block(g, "AnnexWindow", new Vector3(1.15f, 1.15f, .05f), new Vector3(-2.6f, 1.75f, zPara), mats.glass, false);
            MeshKit.Block(g, "AnnexVent", new Vector3(.8f, .28f, .05f), new Vector3(-4.2f, 2.95f, zPara), mats.metal, false);
            Panel(g, "panchayat_info", new Vector3(-3.85f, 0.72f, zPara), 3.6f, 0.82f);              // "यह भवन आपकी सेवा के लिए समर्पित"
            // Antenna standing on the main roof near its back edge, leaned 22° about z.
            MeshKit.Cyl(g, "Antenna", 0.02f, 2.4f, new Vector3(4.6f, 4.16f, 4), mats.metal, false).transform.localRotation = Quaternion.Euler(0, 0, 22);
            // Forecourt, a bench with two seats, chalk yellow post.
            MeshKit.Block(g, "Apron", new Vector3(17, .08f, 4.3f), new Vector3(.5f, .04f, -2.2f), mats.concrete, false, false);
            // The bench is 2.3 m wide and centred at x 2.85. The two seats below sit 0.5 m either
            // side of that centre with yaw 180, turned toward −z, away from the facade.
            FlatBench(g, new Vector3(2.85f, 0, -1.1f), 0, 2.3f, mats.wood);
            Use(g, "PanchayatBench", new Vector3(2.35f, 0, -1.15f), 180, "Sit on the bench", 0, 4, 0f, null, 1.2f, null);
            Use(g, "PanchayatBench", new Vector3(3.35f, 0, -1.15f), 180, "Sit on the bench", 0, 4, 0f, null, 1.2f, null);
            // The same goods colour is used for the post and its stub; the stub's base at 0.5 sits
            // on top of the 0.42 post raised by 0.08.
            var chalk = mats.goods[2];
            MeshKit.Cyl(g, "YellowPost", .18f, .42f, new Vector3(-1.9f, .08f, -3.1f), chalk);
            MeshKit.Cyl(g, "YellowPostStub", .04f, .28f, new Vector3(-1.9f, .5f, -3.1f), chalk, false);
        }

        /// <summary>Water tower: a round reservoir on four columns with tie-beams, a railed gallery, a ladder to the lid, seats on top, and steel steps up from the ground.</summary>
        void WaterTank(Vector3 t)
        {
            // Water tower in its own transform at t. Its heights chain upward from h, so changing
            // h moves the gallery, drum, lid, ladder, seats and stairs together.
            var tw = new GameObject("WaterTank").transform;
            tw.SetParent(staticRoot, false);
            tw.localPosition = t;
            var m = mats.tankConcrete ? mats.tankConcrete : mats.concrete;
            // h is the column height and the gallery's base. The four columns stand at ±half on x
            // and z, forming a 3.4 m square.
            float h = 9.2f, half = 1.7f;
            foreach (var cc in new[] { new Vector2(half, half), new Vector2(-half, half), new Vector2(half, -half), new Vector2(-half, -half) })
                MeshKit.Block(tw, "Column", new Vector3(.32f, h, .32f), new Vector3(cc.x, h / 2, cc.y), m);
            // Each band puts four beams on the sides of that square, each 0.3 longer than the side
            // so it runs past the columns.
            foreach (float yy in new[] { 3.1f, 6.2f })                  // two tie-bands the columns meet at
            {
                MeshKit.Block(tw, "Beam", new Vector3(half * 2 + .3f, .26f, .26f), new Vector3(0, yy, half), m, false);
                MeshKit.Block(tw, "Beam", new Vector3(half * 2 + .3f, .26f, .26f), new Vector3(0, yy, -half), m, false);
                MeshKit.Block(tw, "Beam", new Vector3(.26f, .26f, half * 2 + .3f), new Vector3(half, yy, 0), m, false);
                MeshKit.Block(tw, "Beam", new Vector3(.26f, .26f, half * 2 + .3f), new Vector3(-half, yy, 0), m, false);
            }
            // Walking level of the gallery: h plus the 0.28 thickness of the gallery disc, so 9.48
            // with h at 9.2. The drum, ladder base, stair top and bridge all key off it.
            float Gy = h + 0.28f;
            Solid(MeshKit.Cyl(tw, "Gallery", 3f, 0.28f, new Vector3(0f, h, 0f), m, false));
            // 36 steps of 10°. The post, rail piece and guard wall are skipped at 10°, 20° and
            // 30°, leaving 33. That open arc faces where the bridge slab (z 0.5 to 1.5) reaches
            // the gallery near x 2.6.
            for (int i = 0; i < 36; i++)                                // gallery rail on posts, a break in the run for the ladder
            {
                float r = i * Mathf.PI * 2 / 36f, deg = r * Mathf.Rad2Deg;
                if (deg > 4f && deg < 36f) continue;
                MeshKit.Block(tw, "RailPost", new Vector3(.04f, .95f, .04f), new Vector3(Mathf.Cos(r) * 2.92f, h + 0.75f, Mathf.Sin(r) * 2.92f), mats.metal, false, false);    // vertical steel post
                // Each rail piece is placed 0.087 rad (about 5°) past its post, midway to the
                // next, and turned to lie along the tangent. Its 0.53 m length is about the chord
                // of 10° at radius 2.92.
                MeshKit.Block(tw, "Rail", new Vector3(0.53f, 0.04f, .04f), new Vector3(Mathf.Cos(r + .087f) * 2.92f, h + 1.2f, Mathf.Sin(r + .087f) * 2.92f), mats.metal, false, false).transform.localRotation = Quaternion.Euler(0, -(r + .087f) * Mathf.Rad2Deg + 90, 0);
                // Invisible guard wall just outside the rail ring, at radius 2.95 and 0.56 long,
                // so the gallery edge cannot be walked off except through the open arc.
                Wall(tw, new Vector3(Mathf.Cos(r + .087f) * 2.95f,
                    Gy, Mathf.Sin(r + .087f) * 2.95f), -(r + .087f) * Mathf.Rad2Deg + 90, 0.56f);
            }
            // Drum, lid and gallery get convex mesh colliders through Solid, so they can be stood
            // on and bumped into.
            Solid(MeshKit.Cyl(tw, "Drum", 2.35f, 3.7f, new Vector3(0, Gy, 0), m, false));
            Solid(MeshKit.Cyl(tw, "Lid", 2.45f, .22f, new Vector3(0, Gy + 3.7f, 0), m, false));
            // Top of the lid, where the rooftop fittings, the seats and the ladder-down point sit:
            // Gy plus 3.7 of drum and 0.22 of lid.
            float lidY = Gy + 3.92f;
            MeshKit.Cyl(tw, "Hatch", .55f, .4f, new Vector3(.6f, lidY - .02f, .4f), m, false);   // small round upstand the manhole sits in
            for (int i = 0; i < 8; i++)                                  // a ring of steel posts round the access hatch
            {
                float r = i * Mathf.PI / 4f;
                MeshKit.Block(tw, "TopRail", new Vector3(0.035f, 0.7f, .035f), new Vector3(Mathf.Cos(r) * 1.0f, lidY + 0.35f, Mathf.Sin(r) * 1.0f), mats.metal, false, false);
            }
            // Invisible capsule on the blocker layer, radius 1.05 and centred 0.6 above the lid,
            // which keeps the player out of the ring of posts around the hatch.
            var barrier = new GameObject("HatchBlocker") { layer = PropSet.BlockerLayer };            // round barrier round the hatch
            barrier.transform.SetParent(tw, false);
            barrier.transform.localPosition = new Vector3(0, lidY + 0.6f, 0);
            var tbc = barrier.AddComponent<CapsuleCollider>();
            tbc.radius = 1.05f; tbc.height = 2.4f;
            // 24 walls on a 2.4 m circle just inside the lid's 2.45 m rim, each turned tangent, so
            // the player stays on the lid.
            for (int i = 0; i < 24; i++)                                // invisible rail round the lid edge
            {
                float r = i * Mathf.PI * 2 / 24;
                Wall(tw, new Vector3(Mathf.Cos(r) * 2.4f, lidY, Mathf.Sin(r) * 2.4f), -r * Mathf.Rad2Deg + 90, 0.66f);
            }
            // Two rails at z ±0.22 on the drum's side at x 2.42. The 14 rungs below them are 0.3
            // apart, from Gy + 0.3 up to Gy + 4.2, covering the 3.92 m from the gallery to the lid
            // top.
            for (int s = -1; s <= 1; s += 2)
                MeshKit.Block(tw, "LadderRail", new Vector3(.04f, 4.4f, .04f), new Vector3(2.42f, Gy + 2.2f, s * .22f), mats.metal, false);
            for (int i = 0; i < 14; i++)
                MeshKit.Block(tw, "Rung", new Vector3(.04f, .03f, .44f), new Vector3(2.42f, Gy + 0.3f + i * 0.3f, 0), mats.metal, false, false);
            // The up and down use points get Ladder components whose to fields point at the exit
            // transforms below. The up point on the gallery links to the lid, and the down point
            // on the lid links back to the gallery.
            var up = Use(tw, "TankiLadderUp", new Vector3(2.75f, Gy, 0), -90, "Climb up the tanki", 0, 0, 0f, null, 1.3f, null);
            var down = Use(tw, "TankiLadderDown", new Vector3(1.75f, lidY, 0), 90, "Climb down", 0, 0, 0f, null, 1f, null);
            // Exit markers: LadderTop on the lid beside the hatch ring, LadderBottom on the
            // gallery just off the ladder.
            var topExit = new GameObject("LadderTop").transform; topExit.SetParent(tw, false); topExit.localPosition = new Vector3(1.55f, lidY, 0.6f); topExit.localRotation = Quaternion.Euler(0, 200, 0);
            var botExit = new GameObject("LadderBottom").transform; botExit.SetParent(tw, false); botExit.localPosition = new Vector3(2.7f, Gy, 0.6f); botExit.localRotation = Quaternion.Euler(0, 90, 0);
            up.gameObject.AddComponent<Ladder>().to = topExit;
            down.gameObject.AddComponent<Ladder>().to = botExit;
            // Four seats on the lid at 135°, 180°, 225° and 270° around the centre, at radius
            // 1.75. Each gets yaw 90 minus its angle; for example, 135° gives −45.
            for (int i = 0; i < 4; i++)
            {
                float r = (135 + i * 45) * Mathf.Deg2Rad;
                Use(tw, "TankiSeat", new Vector3(Mathf.Cos(r) * 1.75f, lidY, Mathf.Sin(r) * 1.75f), 90 - r * Mathf.Rad2Deg, "Sit on the tanki", 0, 5, 0f, null, 1f, null);
            }
            // Halfway height for the intermediate landing: 4.74 with the default h.
            float platY = Gy / 2f;
            // Two-flight stair. The first flight climbs from the ground at x 9.2 toward −x to the
            // landing at x 3.7. The second turns back toward +x up to gallery level at x 9.2. A
            // bridge slab at z 0.5 to 1.5 then leads back toward −x to the gallery.
            Stair(tw, new Vector3(9.2f, 0f, 1f), new Vector3(3.7f, platY, 1f), 1f, m);
            // The landing spans x 2.25 to 3.7 and z −0.85 to 1.5, wide enough for both flights (1
            // m wide, at z 1 and −0.35); the four walls after it fence its edges.
            Slab(tw, new Vector3(2.25f, platY, -.85f), new Vector3(3.7f, platY, 1.5f), m);     // platform begins where the steps meet it
            Wall(tw, new Vector3(2.25f, platY, .325f), 90, 2.35f);                      // against the column
            Wall(tw, new Vector3(2.97f, platY, 1.5f), 0, 1.45f);
            Wall(tw, new Vector3(2.97f, platY, -.85f), 0, 1.45f);
            Wall(tw, new Vector3(3.7f, platY, .325f), 90, .35f);
            // The second flight starts at z −0.35, beside the first, so both fit on the same
            // landing and end on the top landing.
            Stair(tw, new Vector3(3.7f, platY, -.35f), new Vector3(9.2f, Gy, -.35f), 1f, m);
            // Top landing where the second flight ends, then the bridge slab back to the gallery.
            // The walls that follow fence their outer edges, and the four columns below hold the
            // landing up.
            Slab(tw, new Vector3(9.2f, Gy, -.85f), new Vector3(10.6f, Gy, 1.5f), m);
            Slab(tw, new Vector3(2.6f, Gy, .5f), new Vector3(9.2f, Gy, 1.5f), m);
            Wall(tw, new Vector3(10.6f, Gy, .325f), 90, 2.35f);
            Wall(tw, new Vector3(9.9f, Gy, -.85f), 0, 1.4f);
            Wall(tw, new Vector3(6.6f, Gy, 1.5f), 0, 8);
            Wall(tw, new Vector3(5.9f, Gy, .5f), 0, 6.6f);
            foreach (float px in new[] { 9.7f, 10.45f })
                foreach (float pz in new[] { -.75f, 1.4f })
                    MeshKit.Block(tw, "Column", new Vector3(.22f, Gy, .22f), new Vector3(px, Gy / 2, pz), m);
            // Bridge posts every 1.15 m from x 3.4 while below 9.2, giving six: 3.4, 4.55, 5.7,
            // 6.85, 8.0 and 9.15.
            for (float bx = 3.4f; bx < 9.2f; bx += 1.15f)
            {
                MeshKit.Block(tw, "BridgeRail", new Vector3(.035f, .95f, .035f), new Vector3(bx, Gy + 0.48f, 1.48f), mats.metal, false, false);
            }
            MeshKit.Block(tw, "BridgeHandrail", new Vector3(7.6f, .04f, .04f), new Vector3(6.4f, Gy + .95f, 1.48f), mats.metal, false, false);
            MeshKit.Block(tw, "BridgeHandrail", new Vector3(6.6f, .04f, .04f), new Vector3(5.9f, Gy + .95f, .52f), mats.metal, false, false);
        }

        /// <summary>
        /// Adds a convex mesh collider to a built part so that it blocks movement.
        /// </summary>
        static void Solid(GameObject go)
        { go.AddComponent<MeshCollider>().convex = true; }

        /// <summary>
        /// Flat walkable slab over the XZ rectangle between corners a and b. Its 0.18 thickness is
        /// centred 0.09 below a.y, so its top is at a.y. Only a.y is read, and corner order does
        /// not matter because of Abs.
        /// </summary>
        void Slab(Transform g, Vector3 a, Vector3 b, Material m)
        {
            Vector3 s = new Vector3(Mathf.Abs(b.x - a.x), .18f, Mathf.Abs(b.z - a.z));
            MeshKit.Block(g, "Landing", s, new Vector3((a.x + b.x) / 2f, a.y - .09f, (a.z + b.z) / 2f), m, true);
        }

        /// <summary>An invisible rail you can't step off.</summary>
        static void Wall(Transform g, Vector3 floor, float yaw, float length)
        {
            // A collider-only object on the blocker layer; no renderer is added.
            var w = new GameObject("GuardWall") { layer = PropSet.BlockerLayer };
            w.transform.SetParent(g, false);
            // Raised by half its 1.1 height so it spans from the floor up to 1.1 above it.
            w.transform.localPosition = floor + Vector3.up * 0.55f;
            w.transform.localRotation = Quaternion.Euler(0, yaw, 0);
            var bc = w.AddComponent<BoxCollider>();
            // The length runs along local x, so yaw turns the wall; it is 0.12 thick.
            bc.size = new Vector3(length, 1.1f, 0.12f);
        }

        /// <summary>
        /// Visible steps plus an invisible ramp, side walls, stringers and handrails between a and
        /// b, width wide. The stair rises along the horizontal direction from a to b, and the
        /// difference between a.y and b.y sets the climb.
        /// </summary>
        void Stair(Transform g, Vector3 a, Vector3 b, float width, Material m)
        {
            float dy = b.y - a.y;
            // Aims for about 0.24 m per riser, with never fewer than 2 steps. For example, a climb
            // from 0 to 4.74 gives round(19.75) = 20 steps.
            int n = Mathf.Max(2, Mathf.RoundToInt(dy / 0.24f));
            Vector3 delta = new Vector3(b.x - a.x, 0, b.z - a.z);
            Vector3 dir = delta.normalized;
            Vector3 side = Vector3.Cross(Vector3.up, dir) * (width / 2);
            // Horizontal run per step: with a 5.5 m span and 20 steps each tread is 0.275 long,
            // plus a 0.05 overlap.
            float run = delta.magnitude / n;
            var rot = Quaternion.LookRotation(dir);
            // Step i sits at the middle of its tread with its top at dy·(i+1)/n, so the last step
            // tops out exactly at b.y.
            for (int i = 0; i < n; i++)
                MeshKit.Block(g, "Step", new Vector3(width, .1f, run + .05f), a + dir * (run * (i + .5f)) + Vector3.up * (dy * (i + 1) / n - .05f), m, false).transform.localRotation = rot;
            // Invisible ramp to walk on, and invisible walls on both sides so you can't fall off.
            var mid = (a + b) / 2; float slopeLen = Vector3.Distance(a, b);
            // Collision uses one ramp along the true slope rather than the steps, so walking up
            // needs no stepping over each riser.
            var slopeRot = Quaternion.LookRotation(b - a);
            var ramp = new GameObject("StairRamp");
            ramp.transform.SetParent(g, false);
            // Moved down half its 0.12 thickness along the ramp's own up axis, so its top surface
            // lies on the line from a to b.
            ramp.transform.localPosition = mid - slopeRot * Vector3.up * 0.06f;
            ramp.transform.localRotation = slopeRot;
            var rc = ramp.AddComponent<BoxCollider>();
            // 0.1 longer than the slope so it meets the floors at both ends.
            rc.size = new Vector3(width, 0.12f, slopeLen + 0.1f);

            // Guard walls come in pieces about 0.4 m long, so the run can follow the slope; a 5.5
            // m span makes 14 pieces of about 0.39.
            int wallSeg = Mathf.CeilToInt(delta.magnitude / 0.4f);
            float segLen = delta.magnitude / wallSeg;
            foreach (float s in new[] { -1f, 1f })
                for (int i = 0; i < wallSeg; i++)
                {
                    float t = (i + .5f) / wallSeg;
                    var w = new GameObject("GuardWall") { layer = PropSet.BlockerLayer };
                    w.transform.SetParent(g, false);
                    // Each piece sits at its fraction along a–b, is pushed sideways by 1.06 times
                    // half the width (just outside the steps) and is raised 0.45.
                    w.transform.localPosition = Vector3.Lerp(a, b, t) + side * s * 1.06f + Vector3.up * 0.45f;
                    w.transform.localRotation = rot;
                    var wc = w.AddComponent<BoxCollider>();
                    // Height is 1.3 plus the rise across one piece, so neighbouring pieces still
                    // overlap vertically on the slope.
                    wc.size = new Vector3(0.1f, 1.3f + dy / wallSeg, segLen);
                }

            // On each side: a stringer under the edge, a handrail 0.95 up along the slope, and
            // five posts at the quarter points.
            foreach (float s in new[] { -1f, 1f })
            {
                MeshKit.Block(g, "Stringer", new Vector3(.12f, .22f, slopeLen), mid + side * s - Vector3.up * .1f, m, false).transform.localRotation = slopeRot;
                MeshKit.Block(g, "Handrail", new Vector3(.04f, .04f, slopeLen), mid + side * s + Vector3.up * .95f, mats.metal, false, false).transform.localRotation = slopeRot;   // along slope: z is the long run
                for (int i = 0; i <= 4; i++)
                    MeshKit.Block(g, "RailPost", new Vector3(.035f, .95f, .035f), Vector3.Lerp(a, b, i / 4f) + side * s + Vector3.up * .48f, mats.metal, false, false);
            }
        }

        /// <summary>
        /// Whitewashed stepped plinth. Each tier's y is the sum of the heights below it: 0, 0.32
        /// and 0.62, then the pole at 0.82.
        /// </summary>
        void FlagPlinth(Vector3 p)
        {
            // A tiered plinth the mast stands on.
            var g = new GameObject("FlagPlinth").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            var m = mats.whitewash ? mats.whitewash : mats.white;
            MeshKit.Cyl(g, "Tier1", .8f, .32f, Vector3.zero, m);
            MeshKit.Cyl(g, "Tier2", .48f, .3f, new Vector3(0, .32f, 0), m, false);
            MeshKit.Cyl(g, "Tier3", .24f, .2f, new Vector3(0, .62f, 0), m, false);
            MeshKit.Cyl(g, "Pole", .03f, .35f, new Vector3(0, .82f, 0), mats.metal, false);
        }

        /// <summary>
        /// Row of whitewashed stones from a to b. n = round(length / 0.55) gives n + 1 stones, one
        /// at each end and the rest evenly between; for example, 5.5 m gives 11 stones.
        /// </summary>
        void StoneRow(Vector3 a, Vector3 b)
        {
            var m = mats.whitewash ? mats.whitewash : mats.white;
            int n = Mathf.RoundToInt(Vector3.Distance(a, b) / .55f);
            for (int i = 0; i <= n; i++)
                MeshKit.Part(staticRoot, "WhiteStone", MeshKit.Sphere(), m, Vector3.Lerp(a, b, (float)i / n) + new Vector3(0, .04f, R(-.08f, .08f)), new Vector3(R(.22f, .32f), R(.1f, .16f), R(.16f, .24f)), false).transform.localRotation = Quaternion.Euler(0, R(0, 180), 0);
        }

        /// <summary>
        /// House at p turned by yaw, with its front at −z. The door is left of centre and the
        /// window right of it, each 0.02 in front of the front face at −d/2.
        /// </summary>
        void VillageHouse(Vector3 p, float yaw, float w, float d, float h)
        {
            var g = new GameObject("VillageHouse").transform; g.SetParent(staticRoot, false); g.localPosition = p; g.localRotation = Quaternion.Euler(0, yaw, 0);
            // Chained checks choose the wall: Chance(.3f) picks raw plaster; otherwise Chance(.5f)
            // picks whitewash (or white); otherwise a plaster comes from mats.plaster.
            var wall = Chance(.3f) ? mats.plasterRaw : Chance(.5f) ? (mats.whitewash ? mats.whitewash : mats.white) : Pick(mats.plaster);
            MeshKit.Block(g, "Body", new Vector3(w, h, d), new Vector3(0, h / 2, 0), wall);
            MeshKit.Block(g, "Roof", new Vector3(w + .3f, .14f, d + .3f), new Vector3(0, h + .07f, 0), mats.concrete, false);
            MeshKit.Block(g, "Door", new Vector3(.95f, 2, .06f), new Vector3(-w * .2f, 1, -d / 2 - .02f), Chance(.5f) ? mats.wood : mats.metal, false);
            MeshKit.Block(g, "Window", new Vector3(.9f, .9f, .05f), new Vector3(w * .25f, 1.5f, -d / 2 - .02f), mats.glass, false);
            Grill(g, w * .25f, 1.5f, -d / 2 - .06f, .9f, .9f);
            MeshKit.Block(g, "Chajja", new Vector3(w * .6f, .07f, .5f), new Vector3(0, 2.3f, -d / 2 - .25f), mats.concrete);
            // Optional tin lean-to reaching 1.05 out from the facade, tilted −10° about x, on two
            // bark poles near its outer edge.
            if (Chance(.4f))
            {
                var shed = MeshKit.Block(g, "TinShed", new Vector3(w * .8f, .04f, 2.2f), new Vector3(0, 2.25f, -d / 2 - 1.05f), mats.shutter, false);
                shed.transform.localRotation = Quaternion.Euler(-10, 0, 0);
                foreach (float x in new[] { -w * .38f, w * .38f })
                    MeshKit.Cyl(g, "ShedPole", .04f, 2, new Vector3(x, 0, -d / 2 - 2.05f), mats.bark, false);
            }
            if (Chance(.5f)) MeshKit.Cyl(g, "RoofTank", .5f, 1, new Vector3(w * .3f, h + .14f, d * .2f), mats.tank, false);
        }

        /// <summary>
        /// Six fixed houses: four near z −24 with varied x, yaw and size, and two turned 90° at x
        /// −36.
        /// </summary>
        void Houses()
        {
            foreach (float fx in new[] { -30f, -18f, 12f, 26f })
                VillageHouse(new Vector3(fx + R(-2, 2), 0, -24 + R(-2, 1)), R(-5, 5), R(5, 7.5f), R(5, 6.5f), R(2.8f, 3.2f));
            VillageHouse(new Vector3(-36, 0, 2), 90, 7, 6, 3.1f); VillageHouse(new Vector3(-36, 0, -8), 90, 6, 5.5f, 3);
        }

        /// <summary>
        /// Raised house: a concrete deck 2.2 m up on a 3×2 grid of stilts, a room set back on the
        /// deck, a front railing and a stair from the ground to the deck.
        /// </summary>
        void StiltHouse(Vector3 p, float yaw)
        {
            var g = new GameObject("StiltHouse").transform; g.SetParent(staticRoot, false); g.localPosition = p; g.localRotation = Quaternion.Euler(0, yaw, 0);
            // hh is both the stilt height and the deck level; the room, roof, doors and windows
            // are all stacked from it.
            float hh = 2.2f;                     // open ground under the deck
            foreach (float x in new[] { -3f, 0, 3f })
                foreach (float z in new[] { -2.2f, 2.2f })
                    MeshKit.Block(g, "Stilt", new Vector3(.35f, hh, .35f), new Vector3(x, hh / 2, z), mats.concrete);
            MeshKit.Block(g, "Deck", new Vector3(7.4f, .2f, 6), new Vector3(0, hh, -.4f), mats.concrete, false);
            var wall = mats.panchayatWall ? mats.panchayatWall : mats.plaster[2];
            MeshKit.Block(g, "Room", new Vector3(6.6f, 2.9f, 4.2f), new Vector3(0, hh + 1.55f, .4f), wall, false);
            MeshKit.Block(g, "Roof", new Vector3(7.2f, .16f, 4.8f), new Vector3(0, hh + 3.08f, .4f), mats.concrete, false);
            foreach (float x in new[] { -1f, .4f })
                MeshKit.Block(g, "Door", new Vector3(.9f, 2.1f, .06f), new Vector3(x, hh + 1.15f, -1.72f), mats.goods[2], false);
            MeshKit.Block(g, "Window", new Vector3(.9f, .9f, .05f), new Vector3(2.2f, hh + 1.6f, -1.72f), mats.glass, false);
            MeshKit.Block(g, "Window", new Vector3(.9f, .9f, .05f), new Vector3(-2.5f, hh + 1.6f, -1.72f), mats.glass, false);
            MeshKit.Block(g, "Railing", new Vector3(7.4f, .9f, .05f), new Vector3(0, hh + .55f, -3.38f), mats.metal, false);
            // Climbs 2.2 over 2 m toward −x at the side of the deck; Stair gives round(2.2 / 0.24)
            // = 9 steps.
            Stair(g, new Vector3(5.6f, 0, -2.6f), new Vector3(3.6f, hh, -2.6f), 1, mats.concrete);
        }

        /// <summary>
        /// Dry pond: the bed and puddle are cylinders squashed by localScale into flat ovals, with
        /// 60 stones scattered around them.
        /// </summary>
        void Pond(Vector3 p)
        {
            var g = new GameObject("Pond").transform; g.SetParent(staticRoot, false); g.localPosition = p;
            var mud = mats.mud ? mats.mud : mats.ground;
            // Dark dry bed and a puddle of water left at the bottom.
            MeshKit.Cyl(g, "DryBed", 9, .02f, new Vector3(0, .005f, 0), mud, false).transform.localScale = new Vector3(22, .01f, 15);
            MeshKit.Cyl(g, "Puddle", 2.6f, .02f, new Vector3(-1.5f, .02f, 1f), mats.glass, false).transform.localScale = new Vector3(6, .01f, 3.8f);
            for (int i = 0; i < 60; i++)
            {
                // Stones go on an elliptical band, with x stretched by 1.2 and z by 0.8, using the
                // R(2.5f, 8.5f) radius, so the middle stays clear for the puddle.
                float a = R(0, Mathf.PI * 2), r = R(2.5f, 8.5f);
                var s = MeshKit.Part(g, "Stone", MeshKit.Sphere(), mats.concrete, new Vector3(Mathf.Cos(a) * r * 1.2f, .05f, Mathf.Sin(a) * r * .8f), new Vector3(R(.15f, .45f), R(.1f, .25f), R(.15f, .4f)), false, true);
                // Shadows are off for these many small stones.
                s.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Date palm at p: a leaning stack of tapering trunk segments, old frond butts on the upper
        /// trunk, and a crown of cached frond meshes at the tip.
        /// </summary>
        void DatePalm(Vector3 p, float h)
        {
            var g = new GameObject("DatePalm").transform; g.SetParent(staticRoot, false); g.localPosition = p;
            // lean is a unit direction close to up. Segments, butts and the crown tip are all
            // positioned along it, so the crown stays on the trunk.
            Vector3 lean = new Vector3(R(-.06f, .06f), 1, R(-.06f, .06f)).normalized;    // tilt applied to the trunk too, so the two agree
            int segs = 8;
            for (int i = 0; i < segs; i++)           // stacked segments: the bole tapers from foot to crown
            {
                // The radius tapers linearly from 0.24 at the base to about 0.179 for the top
                // segment, because i/segs reaches 7/8, not 1.
                float rr = Mathf.Lerp(0.24f, 0.17f, (float)i / segs);
                var seg = MeshKit.Cyl(g, "Trunk", rr, h / segs + 0.05f, Vector3.zero, mats.bark, i == 0);
                seg.transform.localRotation = Quaternion.FromToRotation(Vector3.up, lean);
                // Each segment is centred halfway up its slot along lean; the extra 0.05 in its
                // height makes neighbours overlap and hides the seams.
                seg.transform.localPosition = lean * (h * (i + .5f) / segs);
                // i > 4 means segments 5, 6 and 7. Each gets five butts 72° apart, with the ring
                // rotated 20° more per segment, 15 in all.
                if (i > segs / 2)                    // old frond butts on the upper trunk
                    for (int j = 0; j < 5; j++)
                        MeshKit.Block(g, "LeafBase", new Vector3(.06f, .05f, .32f), lean * (h * i / segs) + Quaternion.Euler(0, j * 72 + i * 20, 0) * Vector3.forward * .15f, mats.bark, false).transform.localRotation = Quaternion.Euler(-35, j * 72 + i * 20, 0);
            }
            // Crown position: lean times h, the top of the trunk.
            var tip = lean * h;
            var frond = mats.palmFrond ? mats.palmFrond : mats.leaves[1];
            // Fronds drooping under their own weight; the last four are dead ones, shorter and browner.
            for (int i = 0; i < 26; i++)
            {
                // Indices 22 to 25 are the dead fronds. They take their pitch from R(55, 80)
                // instead of R(−40, 35), a shorter reach, and a fixed droop of 0.1.
                bool dead = i >= 22;
                float yaw = dead ? R(55, 80) : R(-40, 35);
                float reach = dead ? R(1.8f, 2.4f) : R(2.4f, 3.3f);
                var f = new GameObject("Frond"); f.transform.SetParent(g, false); f.transform.localPosition = tip;
                // The spin around the crown advances 360/22° per frond, so indices 22 to 25 wrap
                // past 360° and fall among the first few.
                f.transform.localRotation = Quaternion.Euler(yaw, i * (360f / 22f) + R(-8, 8), 0);
                // Every FrondMesh call here passes width 0.85, and the cache key leaves width out.
                var mesh = FrondMesh(reach, 0.85f, dead ? .1f : R(.35f, .7f));
                var mf = f.AddComponent<MeshFilter>(); mf.sharedMesh = mesh;
                var rend = f.AddComponent<MeshRenderer>(); rend.sharedMaterial = frond;
                // A MaterialPropertyBlock tints the renderer without creating a new material, so
                // dead fronds keep sharing the live fronds' material.
                if (dead)       // same shader, faded tint
                {
                    var block = new MaterialPropertyBlock();
                    block.SetColor("_BaseColor", new Color(0.75f, 0.6f, 0.38f));
                    rend.SetPropertyBlock(block);
                }
            }
        }

        /// <summary>Single-sided tapering strip for a frond, cached by length and droop.</summary>
        static Mesh FrondMesh(float len, float width, float droop)
        {
            // Key is the length in tenths times 1000, plus the droop in hundredths. For example,
            // len 2.87 and droop 0.52 give 29·1000 + 52 = 29052. Fronds whose values round the
            // same share one mesh.
            int key = Mathf.RoundToInt(len * 10) * 1000 + Mathf.RoundToInt(droop * 100);
            if (frondCache.TryGetValue(key, out var cached)) return cached;
            // Ten segments along the frond: 11 rows of two vertices (22 in all) and 10 quads of
            // two triangles (60 indices).
            const int n = 10;
            var v = new Vector3[(n + 1) * 2]; var uv = new Vector2[v.Length]; var t = new int[n * 6];
            for (int i = 0; i <= n; i++)
            {
                float fr = (float)i / n, z = fr * len;
                // The drop grows with the square of the distance along the frond and reaches
                // droop·len at the tip; droop 0.52 and length 2.87 give a 1.49 m drop.
                float y = -droop * len * fr * fr;        // droops under its own weight
                // The half-width narrows linearly to 35% at the tip: from 0.425 at the base to
                // about 0.149.
                float w = width * .5f * Mathf.Lerp(1, .35f, fr);             // tapers towards the tip
                v[i * 2] = new Vector3(-w, y, z); v[i * 2 + 1] = new Vector3(w, y, z);
                // u spans 0 to 1 at the base and narrows with the width (0.325 to 0.675 at the
                // tip), so the texture is not stretched; v runs 0 to 1 along the length.
                uv[i * 2] = new Vector2(.5f - .5f * w / (width * .5f), fr); uv[i * 2 + 1] = new Vector2(.5f + .5f * w / (width * .5f), fr);
                if (i < n)
                {
                    int k = i * 6, j = i * 2;
                    // Two triangles per quad, between row i (j, j+1) and row i+1 (j+2, j+3). They
                    // have one winding only, so the strip shows from one side unless the material
                    // draws both.
                    t[k] = j; t[k + 1] = j + 2; t[k + 2] = j + 1; t[k + 3] = j + 1; t[k + 4] = j + 2; t[k + 5] = j + 3;
                }
            }
            var mesh = new Mesh { name = "frond", vertices = v, uv = uv, triangles = t };
            // Normals, bounds and tangents are computed from the finished geometry before the mesh
            // is cached.
            mesh.RecalculateNormals(); mesh.RecalculateBounds(); mesh.RecalculateTangents();
            frondCache[key] = mesh;
            return mesh;
        }

        /// <summary>
        /// Broadleaf tree in its own transform at p, turned about y by R(0, 360). It has a trunk up
        /// to the fork, Mathf.RoundToInt(R(4f, 6f)) limbs with a clump of leaf cards at each tip,
        /// more cards around the fork, and a capsule blocker round the trunk.
        /// </summary>
        void Tree(Vector3 p, float height)
        {
            // Leaf cards and bark come from props when it is set and has them; otherwise the crown
            // uses mats.leaves[1] and the bark uses mats.bark.
            var cards = props != null && props.leafCards != null && props.leafCards.Length > 0 ? props.leafCards : null;
            var bark = props != null && props.treeBark ? props.treeBark : mats.bark;
            var t = new GameObject("Tree").transform; t.SetParent(staticRoot, false); t.localPosition = p;
            // A trunk up to the fork, limbs from there with a clump of leaf cards at each tip, and leaves around the fork.
            t.localRotation = Quaternion.Euler(0, R(0, 360), 0);
            // Fork height is the height scaled by the R(.35f, .45f) factor. The trunk radius is
            // 3.5% of the height, so 0.35 m for a 10 m tree.
            float forkY = height * R(.35f, .45f);
            float r = height * .035f;
            var trunk = MeshKit.Cyl(t, "Trunk", r, forkY, Vector3.zero, bark);
            trunk.transform.localRotation = Quaternion.Euler(R(-5, 5), 0, R(-5, 5));
            // Fork point: the top of the slightly tilted trunk, so the limbs grow from where the
            // trunk actually ends.
            var fork = trunk.transform.localRotation * Vector3.up * forkY;
            var crown = cards != null ? Pick(cards) : mats.leaves[1];
            int limbs = Mathf.RoundToInt(R(4f, 6f));
            for (int i = 0; i < limbs; i++)
            {
                float yaw = i * 360f / limbs + R(-20, 20), pitch = R(25, 55);
                // Limbs are spaced evenly in yaw, 360/limbs apart plus jitter, and pitched up by
                // pitch degrees; dir is the resulting unit direction.
                var dir = (Quaternion.Euler(0, yaw, 0) * new Vector3(0, Mathf.Sin(pitch * Mathf.Deg2Rad), Mathf.Cos(pitch * Mathf.Deg2Rad))).normalized;
                float len = height * R(.3f, .42f);
                var branch = MeshKit.Cyl(t, "Branch", r * .45f, len, Vector3.zero, bark, false);
                branch.transform.localRotation = Quaternion.FromToRotation(Vector3.up, dir);
                branch.transform.localPosition = fork + dir * (len / 2);
                // Limb tip. Its 30 cards are scattered in a box scaled by 0.16 of the tree height,
                // biased slightly upward.
                var tip = fork + dir * len;
                const int leavesPer = 30;                  // round clump per limb
                for (int j = 0; j < leavesPer; j++)
                {
                    var off = new Vector3(R(-1, 1), R(-.35f, .5f), R(-1, 1)) * height * .16f;
                    float leafH = height * R(.09f, .14f);
                    var leaf = MeshKit.Part(t, "Leaves", Quad(), crown, tip + off, new Vector3(leafH, leafH, 1), false, true);
                    leaf.transform.localRotation = Quaternion.Euler(R(-60, 60), R(0, 360), R(0, 360));
                }
            }
            const int trunkLeaves = 18;
            for (int i = 0; i < trunkLeaves; i++)           // foliage around the fork
            {
                float leafH = height * R(.1f, .15f);
                var leaf = MeshKit.Part(t, "Leaves", Quad(), crown, fork + new Vector3(R(-1, 1), R(.2f, .8f), R(-1, 1)) * height * .15f, new Vector3(leafH, leafH, 1), false, true);
                leaf.transform.localRotation = Quaternion.Euler(R(-60, 60), R(0, 360), R(0, 360));
            }
            // Capsule on the blocker layer, 2.5 tall, centred 1 m up and 0.15 wider than the
            // trunk, so the player cannot walk through the bole.
            var blocker = new GameObject("TrunkBlocker") { layer = PropSet.BlockerLayer };   // round barrier round the bole
            blocker.transform.SetParent(t, false);
            blocker.transform.localPosition = Vector3.up * 1.0f;
            var bc = blocker.AddComponent<CapsuleCollider>();
            bc.radius = r + .15f; bc.height = 2.5f;
        }

        /// <summary>Scatters a random pick of `set` over the XZ box, skipping spots inside the keep-out.</summary>
        void Scatter(GameObject[] set, int count, Vector2 xRange, Vector2 zRange, Vector2 heightRange,
            System.Func<Vector3, bool> keepOut = null)
        {
            // Nothing is placed for a null or empty set.
            if (set == null || set.Length == 0) return;
            // count is the number of attempts, not placements: spots that keepOut rejects are
            // dropped, not retried.
            for (int i = 0; i < count; i++)
            {
                var pos = new Vector3(R(xRange.x, xRange.y), 0f, R(zRange.x, zRange.y));
                // keepOut returns true for spots to skip; with no predicate, every spot is used.
                if (keepOut != null && keepOut(pos)) continue;
                var item = PropSet.Place(Pick(set), staticRoot, pos, R(0f, 360f), R(heightRange.x, heightRange.y), false);
                // When PropSet.Place returns an object, shadow casting is switched off on all its
                // renderers.
                if (item) foreach (var nd in item.GetComponentsInChildren<Renderer>())
                    nd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Tree layout around the origin: four fixed palms near the buildings, bands of palms and
        /// broadleaf trees further out, and shrubs and grass kept out of the Busy zones.
        /// </summary>
        void Trees()
        {
            // Busy covers three zones: the building block (|x| < 26, z −12 to 30), the CC road
            // (within 3 of z −15) and the mud path (within 3 of x 8.5). For example, (20, 0, 10)
            // lies inside the block and is skipped.
            bool Busy(Vector3 q) => (Mathf.Abs(q.x) < 26 && q.z > -12 && q.z < 30)
                || Mathf.Abs(q.z + 15) < 3 || Mathf.Abs(q.x - 8.5f) < 3;   // the buildings area, the CC road, and the kachcha path
            DatePalm(new Vector3(10.5f, 0, 13.5f), 11); DatePalm(new Vector3(19.5f, 0, 9), 9); DatePalm(new Vector3(-11, 0, 22), 10); DatePalm(new Vector3(5, 0, -3.5f), 8.5f);
            // 22 palms in a band at z 110 to 140, then 10 more whose x sign is set by Chance(.5f),
            // giving two side bands.
            for (int i = 0; i < 22; i++) DatePalm(new Vector3(R(-100, 100), 0, R(110, 140)), R(8, 13));
            for (int i = 0; i < 10; i++) DatePalm(new Vector3(R(55, 95) * (Chance(.5f) ? 1 : -1), 0, R(40, 105)), R(8, 12));
            foreach (var tp in new[] { new Vector3(-15, 0, 13), new Vector3(-24, 0, -2), new Vector3(28, 0, -5), new Vector3(24, 0, 21), new Vector3(-6, 0, 32), new Vector3(40, 0, 12) })
                Tree(tp, R(7, 10));
            for (int i = 0; i < 16; i++) Tree(new Vector3(R(-80, 80), 0, R(-65, -30)), R(6, 11));
            for (int i = 0; i < 8; i++) Tree(new Vector3(R(52, 90) * (Chance(.5f) ? 1 : -1), 0, R(40, 105)), R(7, 11));
            // Shrubs and grass, only where nothing else sits.
            Scatter(props?.shrubs, 18, new Vector2(-55, 55), new Vector2(-45, 50), new Vector2(.6f, 1.2f), Busy);
            Scatter(props?.grassClumps, 70, new Vector2(-55, 55), new Vector2(-45, 50), new Vector2(.25f, .45f), Busy);
            // Finer grass inside the building block itself, kept off a 20 × 14 area around (0.5,
            // 10) and an 8 × 8 square at (14, 19).
            Scatter(props?.grassClumps, 25, new Vector2(-24, 24), new Vector2(-10, 28), new Vector2(.15f, .3f),
                q => (Mathf.Abs(q.x - .5f) < 10 && q.z > 3 && q.z < 17) || (Mathf.Abs(q.x - 14) < 4 && Mathf.Abs(q.z - 19) < 4));
        }


        /// <summary>
        /// Power line: five poles from x −60 to 60 along z −12.6, three wires per span, and a light
        /// pole fed from the middle pole.
        /// </summary>
        void VillagePoles()
        {
            // Poles along the road, 30 m apart, with three wires between them.
            var spans = new List<Vector3>();
            for (float x = -60; x <= 60; x += 30)
            {
                MeshKit.Cyl(staticRoot, "Pole", .12f, 8, new Vector3(x, 0, -12.6f), mats.concrete);
                MeshKit.Block(staticRoot, "CrossArm", new Vector3(.08f, .08f, 1.4f), new Vector3(x, 7.6f, -12.6f), mats.metal, false);
                spans.Add(new Vector3(x, 7.6f, -12.6f));
            }
            // Wires are offset across the cross-arm at z −0.5, 0 and 0.5; 4 spans give 12 wires.
            for (int s = 0; s < spans.Count - 1; s++)
                for (int i = 0; i < 3; i++)               // leads with a little droop
                    Wire(spans[s] + new Vector3(0, 0, -.5f + i * .5f), spans[s + 1] + new Vector3(0, 0, -.5f + i * .5f), R(.6f, 1), .015f);
            // One shorter light pole fed from the line.
            MeshKit.Cyl(staticRoot, "LightPole", .08f, 6.5f, new Vector3(9, 0, 9), mats.metal);
            // spans[2] is the pole at x 0. The feed runs to the light pole's top at (9, 6.3, 9),
            // then a lead drops to (7, 3.9, 10).
            Wire(spans[2], new Vector3(9, 6.3f, 9), .8f, .012f);
            Wire(new Vector3(9, 6.3f, 9), new Vector3(7, 3.9f, 10), .3f, .012f);
        }

        /// <summary>
        /// Field patches around the origin, six on each side.
        /// </summary>
        void Fields()
        {
            // 24 field patches on the four sides around the settlement.
            var green = mats.cropGreen ? mats.cropGreen : mats.leaves[1];
            var gold = mats.cropGold ? mats.cropGold : mats.goods[2];
            var mud = mats.mud ? mats.mud : mats.ground;
            for (int i = 0; i < 24; i++)
            {
                // i % 4 picks the side and i / 4 (integer division, 0 to 5) the slot. Sides 0 and
                // 1 run x −150 to 150 in 60 m steps at z 110 and −75; sides 2 and 3 run z −40 to
                // 100 in 28 m steps at x −105 and 105. For example, i = 9 is side 1, slot 2, at
                // (−30, −75).
                int side = i % 4;
                float x, z;
                if (side == 0) { x = -150 + i / 4 * 60f; z = 110; }
                else if (side == 1) { x = -150 + i / 4 * 60f; z = -75; }
                else if (side == 2) { x = -105; z = -40 + i / 4 * 28f; }
                else { x = 105; z = -40 + i / 4 * 28f; }
                // Chained checks: green when Chance(.6f) holds, otherwise gold or mud by
                // Chance(.5f).
                var m = Chance(.6f) ? green : Chance(.5f) ? gold : mud;
                MeshKit.Block(staticRoot, "Field", new Vector3(R(48, 58), .04f, R(24, 50)), new Vector3(x, .02f, z), m, false, false);
            }
        }

        /// <summary>
        /// Gallery mode: a 340 × 90 ground and a 300 m walkway along x at z 4. Each landmark is
        /// placed in a row north of the walkway through GalleryItem, so each also gets a marker and
        /// a padded footprint.
        /// </summary>
        void BuildGallery()
        {
            MeshKit.Block(staticRoot, "Ground", new Vector3(340, .2f, 90), new Vector3(130, -.1f, 18), mats.villageGround ? mats.villageGround : mats.ground, true, false);
            var cement = mats.laneCement ? mats.laneCement : mats.concrete;
            MeshKit.Block(staticRoot, "Walkway", new Vector3(300, .04f, 3.6f), new Vector3(130, .02f, 4), cement, false, false);
            GalleryItem("Village house", new Vector3(0, 0, 14), 0, 7, 6, v => VillageHouse(v, 0, 7, 6, 3.1f));
            // Cleared so the lane houses below go straight into staticRoot.
            houseParent = null;
            // Three lane houses side by side at x 10, 16.2 and 21.9. With lane line z 9,
            // half-width 1.8 and depth 8, their facades stand at z 10.85 and their centres at
            // 14.85, fronts facing −z toward the walkway.
            LaneHouse(10, 6, 9, 1, 8, 1.8f);
            LaneHouse(16.2f, 5.5f, 9, 1, 8, 1.8f);
            LaneHouse(21.9f, 6.5f, 9, 1, 8, 1.8f);
            Marker(new Vector3(19, 0, 15), "Lane houses (row)", new Color(1f, .85f, .3f));
            // The offsets passed to PanchayatOffice, WaterTank, BusStop and DungCakes match those
            // in BuildRealLayout, so each landmark sits in its footprint the same way in both
            // modes.
            GalleryItem("Panchayat office", new Vector3(42, 0, 16), 0, 14, 8, v => PanchayatOffice(v + new Vector3(-.25f, 0, -3)));
            GalleryItem("Paani tanki", new Vector3(63, 0, 16), 0, 13.5f, 7, v => WaterTank(v + new Vector3(-3.6f, 0, 0)));
            GalleryItem("Hand pump", new Vector3(80, 0, 11), 0, 1.6f, 1.6f, v => HandPump(v));
            // The chai stall is the only gallery item passed frontPlusZ, which adds 180° to its
            // yaw in Placed.
            GalleryItem("Chai stall", new Vector3(92, 0, 13), 0, 4.5f, 6, v => ChaiStall(v), true);
            GalleryItem("Bus stop", new Vector3(108, 0, 12), 0, 7, 3.2f, v => BusStop(v + new Vector3(0, 0, -.8f)));
            GalleryItem("Mandir", new Vector3(124, 0, 14), 0, 7, 7, v => Temple(v, .75f, mats.templeRed ? mats.templeRed : mats.pinkWash));
            GalleryItem("Pradhan ji ka ghar", new Vector3(146, 0, 20), 0, 17, 16, v => PradhanHouse(v));
            GalleryItem("Stilt house", new Vector3(168, 0, 14), 90, 8, 7, v => StiltHouse(v, 0));
            GalleryItem("Gumti", new Vector3(182, 0, 11), 0, 2.6f, 2.4f, v => Gumti(v));
            GalleryItem("Neem chabutra", new Vector3(195, 0, 12), 0, 6.5f, 5, v => NeemChabutra(v));
            GalleryItem("Khatiya under tree", new Vector3(211, 0, 13), 0, 8, 8, v => KhaatTree(v));
            GalleryItem("Charpai", new Vector3(225, 0, 10), 0, 2.2f, 1.2f, v => Charpai(staticRoot, v, 0));
            GalleryItem("Dung cakes", new Vector3(240, 0, 10), 0, 14, 3, v => DungCakes(v + new Vector3(-6.5f, 0, 0)));
            GalleryItem("Talaab", new Vector3(266, 0, 16), 0, 22, 15, v => Pond(v));
            Debug.Log("[Gallery] built");
        }

        /// <summary>
        /// Places one gallery landmark through Placed and labels it with a yellow marker at the
        /// same point.
        /// </summary>
        void GalleryItem(string label, Vector3 at, float rot, float w, float d, System.Action<Vector3> build, bool frontPlusZ = false)
        {
            Placed(at, rot, w, d, build, frontPlusZ);
            Marker(at, label, new Color(1f, .85f, .3f));
        }

        /// <summary>
        /// Lane grid: a main lane at MainLaneX and three crossing lanes at LaneZ. Each crossing
        /// lane is lined on both sides with lane houses and has wires zig-zagging across it.
        /// </summary>
        void LaneCluster()
        {
            var cement = mats.laneCement ? mats.laneCement : mats.concrete;
            // The main lane spans z 40 to 104, crossing all three lanes.
            MeshKit.Block(staticRoot, "MainLane", new Vector3(3.2f, .05f, 64), new Vector3(MainLaneX, .025f, 72), cement, false, false);
            foreach (float lz in LaneZ)
            {
                MeshKit.Block(staticRoot, "Lane", new Vector3(96, .05f, 3.2f), new Vector3(0, .025f, lz), cement, false, false);
                for (int side = -1; side <= 1; side += 2)
                {
                    // For each side, houses are packed from x −46 toward +x until x reaches 46.
                    // Each pass of the loop either jumps past the main lane, leaves a gap or
                    // places a house.
                    float x = -46;
                    while (x < 46)
                    {
                        float w = R(4.5f, 8f);
                        // A plot that would reach into x 6.5 to 10.5 (the main lane strip plus a
                        // 0.4 m margin) is dropped and x jumps to 10.5. For example, x 3 with w 5
                        // would reach 8, so the next try starts at 10.5.
                        if (x + w > 6.5f && x < 10.5f) x = 10.5f;          // keep the main lane clear
                        else if (Chance(.06f)) x += R(2f, 3.5f);          // an empty plot
                        else
                        {
                            // On the z 70 lane, plots starting between x −37 and −25 are left
                            // empty, but x still advances, keeping that stretch open.
                            if (!(Mathf.Abs(lz - 70) < 1 && x > -37 && x < -25))
                                LaneHouse(x, w, lz, side);
                            // The next plot starts at the end of this one, plus a gap from R(0,
                            // .15f).
                            x += w + R(0, .15f);
                        }
                    }
                }
            }
            // Five wires per lane, each crossing diagonally from one side at x to the other side
            // at x + 16, starting and ending 0.2 beyond the lane edges.
            foreach (float lz in LaneZ)
                for (float x = -40; x < 40; x += 16)
                    Wire(new Vector3(x, 5.6f, lz - LaneHalf - .2f), new Vector3(x + 16, 5.4f, lz + LaneHalf + .2f), R(.4f, .9f), .012f);
        }

        /// <summary>
        /// Builds one house whose facade faces a lane line at z = lz in the current frame, on side
        /// +1 (extending toward +z) or −1; x0 and w set its span along x. depthArg and halfArg
        /// override the depth and the lane half-width when positive. The parent is houseParent when
        /// set, otherwise staticRoot.
        /// </summary>
        void LaneHouse(float x0, float w, float lz, int side, float depthArg = -1f, float halfArg = -1f)
        {
            var g = new GameObject("LaneHouse").transform;
            g.SetParent(houseParent ? houseParent : staticRoot, false);
            float depth = depthArg > 0 ? depthArg : R(7, 8.5f);
            // Facade plane, 0.05 beyond the lane edge; for example, lz 70, side 1 and LaneHalf 1.6
            // give 71.65.
            float front = lz + side * ((halfArg > 0 ? halfArg : LaneHalf) + .05f);
            // Centre of the body, half the depth further from the lane; with depth 8 that is z
            // 75.65.
            float cx = x0 + w / 2, cz = front + side * depth / 2;
            float toward = -side;
            // Positive offsets move toward the lane, so parts placed at Face(o) stand o in front
            // of the facade, while Face(-.08) puts the parapet just behind it.
            float Face(float o) => front + toward * o;       // z just in front of the facade
            // kind is rng.Next(5). The switch maps 0 and 4 to brick, 1 to limewash, 2 to mud wall
            // and anything else to one of five colour washes, falling back to white when the pick
            // is null.
            int kind = rng.Next(5);
            // && binds before ||: kind 4 is always two storeys, and kind 3 only when Chance(.35f)
            // holds. Two-storey bodies are 6 m tall.
            bool twoStorey = kind == 4 || kind == 3 && Chance(.35f);
            float h = twoStorey ? 6f : R(2.9f, 3.3f);
            Material wall;
            switch (kind)
            {
                case 0:
                case 4:
                    wall = mats.mortarBrick ? mats.mortarBrick : mats.brick;
                    break;
                case 1:
                    wall = mats.limewash ? mats.limewash : mats.white;
                    break;
                case 2:
                    wall = mats.mudWall ? mats.mudWall : mats.plasterRaw;
                    break;
                default:
                    wall = Pick(new[] { mats.pinkWash, mats.blueWash, mats.limewash, mats.plaster[3], mats.plaster[1] }) ?? mats.white;
                    break;
            }
            MeshKit.Block(g, "Body", new Vector3(w, h, depth), new Vector3(cx, h / 2, cz), wall, true, true);
            // Parsed as kind 1, or kind 2 with Chance(.5f); the band is 0.9 high along the foot of
            // the facade.
            if (kind == 1 || kind == 2 && Chance(.5f))
                MeshKit.Block(g, "BlueBand", new Vector3(w + .01f, .9f, .02f), new Vector3(cx, .45f, Face(.005f)), mats.blueWash ? mats.blueWash : mats.goods[1], false, true);
            // Kind 2 always gets a pitched tile roof, and kind 1 gets one when Chance(.6f) holds.
            // Every other house gets a flat slab with an optional parapet, tank and straw, plus a
            // first-floor slab if it has two storeys.
            if (kind == 2 || kind == 1 && Chance(.6f))
                TiledRoof(g, new Vector3(cx, h, cz), w + .6f, depth + .9f, R(1.2f, 1.7f), wall);
            else
            {
                MeshKit.Block(g, "Slab", new Vector3(w + .25f, .15f, depth + .25f), new Vector3(cx, h + .07f, cz), mats.concrete, false, true);
                if (Chance(.6f))
                    MeshKit.Block(g, "Parapet", new Vector3(w, .6f, .15f), new Vector3(cx, h + .45f, Face(-.08f)), wall, false, true);
                if (Chance(.35f))
                    MeshKit.Cyl(g, "RoofTank", .5f, 1, new Vector3(cx + w * .25f, h + .15f, cz), mats.tank, false);
                if (Chance(.3f))
                    MeshKit.Block(g, "RoofStraw", new Vector3(R(1.2f, 2.2f), R(.5f, 1f), R(1.2f, 2f)), new Vector3(cx - w * .2f, h + .5f, cz), mats.thatch ? mats.thatch : mats.bark, false, true);
                // A projecting floor band at y 3 marks the upper storey; it is 0.7 deep and
                // centred 0.3 out from the facade.
                if (twoStorey)
                    MeshKit.Block(g, "FloorSlab", new Vector3(w + .35f, .14f, .7f), new Vector3(cx, 3, Face(.3f)), mats.concrete, false, true);
            }
            // The door stands in the left part of the house. Brick kinds 0 and 4 get a wide
            // shutter; the rest get a 1 m door in wood or a goods colour.
            float doorX = x0 + w * R(.25f, .4f);
            bool shopFront = kind == 0 || kind == 4;
            var doorMat = shopFront ? (mats.tinSheet ? mats.tinSheet : mats.shutter) : Chance(.5f) ? mats.wood : mats.goods[Chance(.5f) ? 1 : 3];
            float doorW = shopFront ? R(1.4f, 2.2f) : 1f;
            MeshKit.Block(g, "Door", new Vector3(doorW, 2.1f, .06f), new Vector3(doorX, 1.05f, Face(.02f)), doorMat, false, true);
            if (Chance(.7f))
            {
                // Window at three quarters of the width, with a grill and a chajja above it.
                float wx = x0 + w * .75f;
                MeshKit.Block(g, "Window", new Vector3(.8f, .8f, .05f), new Vector3(wx, 1.75f, Face(.02f)), mats.glass, false, true);
                Grill(g, wx, 1.75f, Face(.06f), .8f, .8f);
                MeshKit.Block(g, "Chajja", new Vector3(1.1f, .06f, .4f), new Vector3(wx, 2.45f, Face(.2f)), mats.concrete, true, true);
            }
            // Optional tin awning, tilted side·12° about x, so the slope is mirrored between the
            // two sides of the lane.
            if (Chance(.3f))
                MeshKit.Block(g, "TinAwning", new Vector3(w * .6f, .03f, 1.1f), new Vector3(cx, 2.6f, Face(.55f)), mats.tinSheet ? mats.tinSheet : mats.shutter, true, true).transform.localRotation = Quaternion.Euler(side * 12, 0, 0);
            // Optional chabutra 0.6 in front of the facade, at most 3.2 wide.
            if (Chance(.4f))
                Chabutra(g, x0 + w * .62f, Face(.6f), Mathf.Min(w * .55f, 3.2f), side);
            if (Chance(.2f))
                MilkCan(g, new Vector3(x0 + w * .12f, 0, Face(.3f)));
            // Optional hand mill: a disc turned 80° about x so it stands nearly upright against
            // the facade.
            if (Chance(.15f))
            {
                var chakki = MeshKit.Cyl(g, "Chakki", .32f, .1f, Vector3.zero, mats.concrete, false);
                chakki.transform.localPosition = new Vector3(x0 + .25f, .33f, Face(.12f));
                chakki.transform.localRotation = Quaternion.Euler(80, 0, 0);
            }
            // Optional pair of sacks near the right end of the facade.
            if (Chance(.2f))
                for (int i = 0; i < 2; i++)
                    MeshKit.Part(g, "Sack", MeshKit.Sphere(), mats.whitewash ? mats.whitewash : mats.white, new Vector3(x0 + w - .5f - i * .45f, .22f + i * .05f, Face(.3f)), new Vector3(.5f, .45f, .4f), false, true);
        }

        /// <summary>
        /// Gable roof over an eaves rectangle w by d. Two tile slabs meet at a ridge rise above
        /// eavesCenter, and six stacked blocks in the wall material fill the gable under them.
        /// </summary>
        void TiledRoof(Transform g, Vector3 eavesCenter, float w, float d, float rise, Material wall)
        {
            float half = d / 2;
            // Slope length and pitch of each half; for example, d 8.9 and rise 1.5 give half 4.45,
            // a slope of about 4.70 and a pitch of about 18.6°.
            float slope = Mathf.Sqrt(half * half + rise * rise);
            float pitch = Mathf.Atan2(rise, half) * Mathf.Rad2Deg;
            var tiles = mats.clayTiles ? mats.clayTiles : mats.brick;
            // Each slope is centred a quarter of the depth out and half the rise up, then turned
            // ±pitch about x; 0.25 is added to its length so the slab runs a little past both
            // ends.
            for (int s = -1; s <= 1; s += 2)
                MeshKit.Block(g, "Tiles", new Vector3(w, .08f, slope + .25f), eavesCenter + new Vector3(0, rise / 2, s * half / 2), tiles, false, true).transform.localRotation = Quaternion.Euler(s * pitch, 0, 0);
            MeshKit.Block(g, "Ridge", new Vector3(w, .12f, .2f), eavesCenter + Vector3.up * (rise + .02f), tiles, false, true);
            for (int i = 0; i < 6; i++)          // stepped gable fill under the slopes
            {
                float t = (i + .5f) / 6f;
                // Block i covers band i of the rise and is 92% of the depth times (1 − t) deep, so
                // the stack narrows toward the ridge like a gable. Its width of w − 0.65 keeps it
                // inside the eaves overhang.
                float depthAt = d * .92f * (1 - t);
                MeshKit.Block(g, "Gable", new Vector3(w - .65f, rise / 6 + .01f, depthAt), eavesCenter + Vector3.up * (rise * t), wall, false, true);
            }
        }

        /// <summary>
        /// Brick seat 0.55 high at (x, z) in front of a facade. The sit point is 0.35 toward the
        /// lane and turned by side, and four dung cakes sit on the house side.
        /// </summary>
        void Chabutra(Transform g, float x, float z, float w, int side)
        {
            var brick = mats.mortarBrick ? mats.mortarBrick : mats.brick;
            MeshKit.Block(g, "Chabutra", new Vector3(w, .55f, 1), new Vector3(x, .275f, z), brick, true, true);
            Use(g, "Chabutra", new Vector3(x, .15f, z - side * .35f), side > 0 ? 180 : 0, "Sit on the chabutra", 0, 4, 0f, null, 1.2f, null);
            var dung = mats.dungCake ? mats.dungCake : mats.bark;
            for (int i = 0; i < 4; i++)          // uple slapped on the wall behind
                MeshKit.Part(g, "Uple", MeshKit.Sphere(), dung, new Vector3(x - w / 2 + .3f + i * .28f, .75f, z + side * .42f), new Vector3(.3f, .32f, .06f), false, true).transform.localRotation = Quaternion.Euler(side * -15, R(-10, 10), R(-10, 10));
        }

        /// <summary>
        /// Milk can stacked from body, neck and lid cylinders at p, each starting where the one
        /// below ends (0.45 and 0.57).
        /// </summary>
        void MilkCan(Transform g, Vector3 p)
        {
            var steel = mats.steel ? mats.steel : mats.metal;
            MeshKit.Cyl(g, "MilkCan", .17f, .45f, p, steel, false);
            MeshKit.Cyl(g, "MilkCanNeck", .09f, .12f, p + Vector3.up * .45f, steel, false);
            MeshKit.Cyl(g, "MilkCanLid", .11f, .04f, p + Vector3.up * .57f, steel, false);
        }

        /// <summary>
        /// Pradhan's compound: a 16 × 14 walled yard with a pink house at the back, and a veranda
        /// with a takht, charpai, tulsi chaura, hand pump, stools and a washing line. Coordinates
        /// are relative to c, which Placed passes as zero.
        /// </summary>
        void PradhanHouse(Vector3 c)
        {
            var g = new GameObject("PradhanHouse").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = c;
            var pink = mats.pinkWash ? mats.pinkWash : mats.plaster[0];
            var cement = mats.laneCement ? mats.laneCement : mats.concrete;
            float W = 16, D = 14;
            CompoundWall(g, W, D);
            MeshKit.Block(g, "Courtyard", new Vector3(W - .3f, .06f, D - .3f), new Vector3(0, .03f, 0), cement, false, false);
            // hz is 4.2 and the house front sits at hz − 2.1 = 2.1. The veranda items are placed
            // from hz, so moving the house moves them too.
            float hz = D / 2 - 2.8f;
            MeshKit.Block(g, "House", new Vector3(W - 1, 3.3f, 5), new Vector3(0, 1.65f, hz + .4f), pink, true, true);
            MeshKit.Block(g, "HouseSlab", new Vector3(W - .6f, .16f, 5.4f), new Vector3(0, 3.38f, hz + .4f), mats.concrete, false, true);
            // Plinth in front of the house, from z −0.4 to 2.2, with two steps down at its front
            // and the pillars along z −0.1.
            MeshKit.Block(g, "Plinth", new Vector3(W - 1, .4f, 2.6f), new Vector3(0, .2f, hz - 3.3f), cement, true, true);
            for (int i = 0; i < 2; i++)
                MeshKit.Block(g, "Step", new Vector3(2, .2f, .35f), new Vector3(-2, .1f + i * .2f, hz - 4.75f + i * .3f), cement, false, true);
            foreach (float x in new[] { -6.2f, -2.2f, 2.2f, 6.2f })       // veranda pillars
            {
                MeshKit.Cyl(g, "Pillar", .14f, 2.4f, new Vector3(x, .4f, hz - 4.3f), mats.whitewash ? mats.whitewash : mats.white, true);
                MeshKit.Block(g, "PillarBase", new Vector3(.45f, .25f, .45f), new Vector3(x, .52f, hz - 4.3f), mats.maroonTrim ? mats.maroonTrim : mats.wood, false, true);
            }
            // Veranda roof at y 3, tilted −12° about x.
            MeshKit.Block(g, "VerandaTiles", new Vector3(W - .4f, .08f, 3.4f), new Vector3(0, 3, hz - 3.4f), mats.clayTiles ? mats.clayTiles : mats.brick, false, true).transform.localRotation = Quaternion.Euler(-12, 0, 0);
            MeshKit.Block(g, "Beam", new Vector3(W - 1, .18f, .2f), new Vector3(0, 2.8f, hz - 4.3f), mats.wood, false, true);
            foreach (float x in new[] { -4.2f, .6f })
                MeshKit.Block(g, "Door", new Vector3(1.1f, 2.2f, .06f), new Vector3(x, 1.5f, hz - 2.12f), mats.wood, false, true);
            foreach (float x in new[] { -6.2f, 3.6f, 6f })
                MeshKit.Block(g, "Window", new Vector3(1, 1, .05f), new Vector3(x, 1.9f, hz - 2.12f), mats.glass, false, true);
            MeshKit.Block(g, "RedBand", new Vector3(W - 1, .12f, .02f), new Vector3(0, 1.1f, hz - 2.11f), mats.maroonTrim ? mats.maroonTrim : mats.goods[0], false, true);

            // Takht on the veranda.
            var takht = new GameObject("Takht").transform;
            takht.SetParent(g, false);
            takht.localPosition = new Vector3(-6, .4f, hz - 3.2f);
            MeshKit.Block(takht, "Top", new Vector3(2, .12f, 1), new Vector3(0, .45f, 0), mats.wood, false, true);
            PropSet.FurnitureBox(takht, new Vector3(0, .1f, 0), new Vector3(2, .99f, 1), true);
            MeshKit.Block(takht, "Cover", new Vector3(1.95f, .08f, .95f), new Vector3(0, .55f, 0), mats.goods[4], false, true);
            MeshKit.Block(takht, "Pillow", new Vector3(.6f, .15f, .4f), new Vector3(-.6f, .65f, 0), mats.goods[7], false, true);
            foreach (var leg in new[] { new Vector2(-.9f, -.42f), new Vector2(.9f, -.42f), new Vector2(-.9f, .42f), new Vector2(.9f, .42f) })
                MeshKit.Block(takht, "Leg", new Vector3(.09f, .42f, .09f), new Vector3(leg.x, .21f, leg.y), mats.wood, false, true);
            Use(takht, "Takht", new Vector3(.4f, .12f, -.3f), 180, "Sit on the takht", 0, 4, 0f, null, 1.4f, null);

            Charpai(g, new Vector3(3.8f, 0, -1.8f), 10);
            MeshKit.Block(g, "TulsiChaura", new Vector3(.7f, .9f, .7f), new Vector3(-1, .45f, -1.2f), mats.maroonTrim ? mats.maroonTrim : pink, true, true);
            MeshKit.Block(g, "TulsiTop", new Vector3(.8f, .08f, .8f), new Vector3(-1, .94f, -1.2f), mats.whitewash ? mats.whitewash : mats.white, false, true);
            for (int i = 0; i < 6; i++)
                MeshKit.Part(g, "Tulsi", MeshKit.Sphere(), mats.leaves[0], new Vector3(-1 + R(-.15f, .15f), 1.15f + i * .07f, -1.2f + R(-.15f, .15f)), Vector3.one * R(.18f, .28f), false, true);
            // Hand pump inside the yard. Within Placed, c is zero, so it lands in the compound
            // frame too.
            HandPump(c + new Vector3(-5.8f, 0, 1.6f));
            foreach (var mp in new[] { new Vector3(-2.6f, 0, -2.8f), new Vector3(-2f, 0, -3.3f) })
            {
                MeshKit.Cyl(g, "Moodha", .22f, .42f, mp, mats.thatch ? mats.thatch : mats.wood, true);
                MeshKit.Cyl(g, "MoodhaTop", .24f, .04f, mp + Vector3.up * .42f, mats.wood, false);
            }

            // Washing line with sarees swaying on it.
            var lineA = new Vector3(-7.5f, 1.9f, -4.6f);
            // The line runs from (−7.5, −4.6) to (7.5, −3.2) at height 1.9 across the front yard,
            // with posts under both ends.
            var lineB = new Vector3(7.5f, 1.9f, -3.2f);
            MeshKit.Cyl(g, "LinePost", .04f, 2, lineA - Vector3.up * 1.9f, mats.bark, false);
            MeshKit.Cyl(g, "LinePost", .04f, 2, lineB - Vector3.up * 1.9f, mats.bark, false);
            Wire(c + lineA, c + lineB, .25f, .012f);
            var cloths = new[] { mats.goods[6], mats.goods[4], mats.goods[2], mats.goods[7] };
            for (int i = 0; i < 4; i++)
            {
                var pivot = new GameObject("Saree").transform;
                // Sarees go under liveRoot, which Placed has swapped to the rotated live frame, so
                // they line up with the static compound.
                pivot.SetParent(liveRoot, false);
                // Four pivots at 20%, 38%, 56% and 74% along the line, each 0.12 below it.
                pivot.localPosition = c + Vector3.Lerp(lineA, lineB, .2f + i * .18f) - Vector3.up * .12f;
                // The cloth hangs 0.7 below its pivot, so its top edge is at the pivot. It is
                // turned to lie along the line: atan2(15, 1.4) − 90 is about −5.3°.
                MeshKit.Block(pivot, "Cloth", new Vector3(R(1f, 1.4f), 1.4f, .02f), new Vector3(0, -.7f, 0), cloths[i], false, true).transform.localRotation = Quaternion.Euler(0, Mathf.Atan2(lineB.x - lineA.x, lineB.z - lineA.z) * Mathf.Rad2Deg - 90, 0);
                pivot.gameObject.AddComponent<Sway>().amplitude = R(3, 6);
            }
        }

        /// <summary>
        /// Decorated boundary around a W × D rectangle centred on g's origin: solid runs at the
        /// back and sides, a front split by a 4.4 m gate block, and a platform and drain outside
        /// the gate.
        /// </summary>
        void CompoundWall(Transform g, float W, float D)
        {
            var wall = mats.mustardWall ? mats.mustardWall : mats.plaster[2];
            var trim = mats.orangeTrim ? mats.orangeTrim : mats.goods[7];
            float h = 3.4f;
            // Builds one straight run from a to b: a 0.3 m thick wall turned to follow a–b,
            // pilasters, top and base bands, and a row of merlons on top.
            void Run(Vector3 a, Vector3 b)
            {
                var v = b - a;
                float len = v.magnitude;
                var rot = Quaternion.LookRotation(v.normalized);
                MeshKit.Block(g, "CompoundWall", new Vector3(.3f, h, len), (a + b) / 2 + Vector3.up * h / 2, wall, true, true).transform.localRotation = rot;
                // At least 2 intervals, about one per 3.6 m, with posts at both ends. A 16 m run
                // gets round(4.44) = 4 intervals, so 5 pilasters 4 m apart.
                int pilasters = Mathf.Max(2, Mathf.RoundToInt(len / 3.6f));
                for (int i = 0; i <= pilasters; i++)
                    MeshKit.Block(g, "Pilaster", new Vector3(.45f, h + .1f, .45f), Vector3.Lerp(a, b, (float)i / pilasters) + Vector3.up * (h + .1f) / 2, trim, false, true);
                MeshKit.Block(g, "TopBand", new Vector3(.4f, .22f, len), (a + b) / 2 + Vector3.up * (h - .15f), trim, false, true).transform.localRotation = rot;
                MeshKit.Block(g, "BaseBand", new Vector3(.36f, .3f, len), (a + b) / 2 + Vector3.up * .15f, trim, false, true).transform.localRotation = rot;
                // One merlon per 0.55 m, each centred in its slot; 16 m gives round(29.1) = 29.
                int merlons = Mathf.RoundToInt(len / .55f);
                for (int i = 0; i < merlons; i++)
                {
                    var mp = Vector3.Lerp(a, b, (i + .5f) / merlons) + Vector3.up * (h + .32f);
                    MeshKit.Part(g, "Kangura", MeshKit.Sphere(), wall, mp, new Vector3(.3f, .5f, .42f), false, true).transform.localRotation = rot;
                    MeshKit.Block(g, "KanguraBase", new Vector3(.28f, .22f, .42f), mp - Vector3.up * .22f, wall, false, true).transform.localRotation = rot;
                }
            }
            float hw = W / 2, hd = D / 2;
            Run(new Vector3(-hw, 0, hd), new Vector3(hw, 0, hd));
            Run(new Vector3(hw, 0, -hd), new Vector3(hw, 0, hd));
            Run(new Vector3(-hw, 0, -hd), new Vector3(-hw, 0, hd));
            // The two front runs stop at x ±2.2, the edges of the gate block. Each is 5.8 m long,
            // giving 3 pilasters and 11 merlons.
            Run(new Vector3(-hw, 0, -hd), new Vector3(-2.2f, 0, -hd));      // front wall, split by the gate
            Run(new Vector3(2.2f, 0, -hd), new Vector3(hw, 0, -hd));

            // Plane 0.35 in front of the front wall line. The door, studs, diamonds, star and
            // niches are set slightly in front of it.
            float gateZ = -hd - .35f;
            // Gate block 4.4 wide and 0.9 taller than the walls, filling the gap between the front
            // runs.
            MeshKit.Block(g, "GateBlock", new Vector3(4.4f, h + .9f, 1), new Vector3(0, (h + .9f) / 2, -hd + .15f), wall, true, true);
            MeshKit.Block(g, "GateChajja", new Vector3(4.8f, .18f, 1.1f), new Vector3(0, h + .25f, gateZ - .2f), trim, false, true);
            MeshKit.Block(g, "GateBase", new Vector3(4.42f, .32f, 1.02f), new Vector3(0, .16f, -hd + .15f), trim, false, true);
            var frame = mats.doorFrame ? mats.doorFrame : mats.white;
            MeshKit.Block(g, "DoorSurround", new Vector3(2.1f, 3, .05f), new Vector3(0, 1.5f, gateZ - .01f), frame, false, true);
            MeshKit.Block(g, "Door", new Vector3(1.4f, 2.4f, .08f), new Vector3(0, 1.2f, gateZ - .04f), mats.tank, true, true);
            MeshKit.Block(g, "DoorSplit", new Vector3(.04f, 2.38f, .1f), new Vector3(0, 1.2f, gateZ - .06f), mats.metal, false, true);
            for (int i = 0; i < 3; i++)
                foreach (float x in new[] { -.35f, .35f })
                    MeshKit.Part(g, "Stud", MeshKit.Sphere(), mats.metal, new Vector3(x, .6f + i * .65f, gateZ - .09f), Vector3.one * .07f, false, true);
            var purple = mats.purple ? mats.purple : mats.goods[6];
            for (int i = 0; i < 7; i++)
                foreach (float x in new[] { -.88f, .88f })
                    MeshKit.Block(g, "Diamond", new Vector3(.12f, .12f, .02f), new Vector3(x, .35f + i * .38f, gateZ - .04f), purple, false, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            for (int i = 0; i < 5; i++)
                MeshKit.Block(g, "Diamond", new Vector3(.12f, .12f, .02f), new Vector3(-.6f + i * .3f, 2.78f, gateZ - .04f), purple, false, true).transform.localRotation = Quaternion.Euler(0, 0, 45);
            for (int i = 0; i < 2; i++)
                MeshKit.Block(g, "Star", new Vector3(.22f, .22f, .02f), new Vector3(0, 3.25f, gateZ - .04f), mats.goods[2], false, true).transform.localRotation = Quaternion.Euler(0, 0, i * 45);
            foreach (float x in new[] { -1.6f, 1.6f })
            {
                MeshKit.Block(g, "Niche", new Vector3(.36f, .42f, .03f), new Vector3(x, 1.85f, gateZ - .03f), mats.whitewash ? mats.whitewash : mats.white, false, true);
                MeshKit.Part(g, "NicheArch", MeshKit.Sphere(), mats.whitewash ? mats.whitewash : mats.white, new Vector3(x, 2.06f, gateZ - .03f), new Vector3(.36f, .3f, .03f), false, true);
                MeshKit.Block(g, "NicheInside", new Vector3(.22f, .3f, .02f), new Vector3(x, 1.85f, gateZ - .05f), mats.interior, false, true);
            }
            MeshKit.Block(g, "Platform", new Vector3(W + 1, .12f, 2.2f), new Vector3(0, .06f, -hd - 1.4f), mats.concrete, false, false);
            MeshKit.Block(g, "DrainLip", new Vector3(W - 5, .45f, .5f), new Vector3(-hw + (W - 5) / 2 - 2.5f, .22f, -hd - .7f), mats.concrete, true, true);
            MeshKit.Block(g, "Drain", new Vector3(W, .04f, .35f), new Vector3(0, .01f, -hd - 2.7f), mats.darkConcrete, false, false);
            // Knock point 1.1 in front of the gate, with yaw 0, turned toward +z and so toward the
            // gate.
            Use(g, "PradhanGate", new Vector3(0, 0, gateZ - 1.1f), 0, "Knock (Pradhan ji ka ghar)", 0, 1, 2.5f, "Andar se awaaz: \"Kaun hai?\"", 1.6f, null);
        }

        /// <summary>
        /// Rope bed at p in parent, turned by yaw: a woven top at 0.5 inside four rails, four legs,
        /// a furniture box and a sit point.
        /// </summary>
        void Charpai(Transform parent, Vector3 p, float yaw)
        {
            var g = new GameObject("Charpai").transform;
            g.SetParent(parent, false);
            g.localPosition = p;
            g.localRotation = Quaternion.Euler(0, yaw, 0);
            MeshKit.Block(g, "Weave", new Vector3(1.85f, .03f, .85f), new Vector3(0, .5f, 0), mats.charpaiWeave ? mats.charpaiWeave : mats.wood, false, true);
            foreach (float z in new[] { -.45f, .45f })
                MeshKit.Block(g, "Rail", new Vector3(2, .08f, .07f), new Vector3(0, .5f, z), mats.wood, false, true);
            foreach (float x in new[] { -.97f, .97f })
                MeshKit.Block(g, "Rail", new Vector3(.07f, .08f, .95f), new Vector3(x, .5f, 0), mats.wood, false, true);
            foreach (var leg in new[] { new Vector2(-.97f, -.45f), new Vector2(.97f, -.45f), new Vector2(-.97f, .45f), new Vector2(.97f, .45f) })
                MeshKit.Cyl(g, "Leg", .05f, .55f, new Vector3(leg.x, 0, leg.y), mats.wood, false);
            PropSet.FurnitureBox(g, new Vector3(0, .27f, 0), new Vector3(2, .54f, .95f), true);
            Use(g, "Charpai", new Vector3(0, .06f, -.3f), 180, "Sit on the charpai", 0, 4, 0f, null, 1.4f, null);
        }

        /// <summary>
        /// Temple at p, scaled uniformly by s. All static parts are built in unscaled units under g
        /// and shrink with it.
        /// </summary>
        void Temple(Vector3 p, float s, Material paint)
        {
            var g = new GameObject("Temple").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            g.localScale = Vector3.one * s;
            // A null paint falls back to white.
            paint = paint ? paint : mats.white;
            MeshKit.Block(g, "Platform", new Vector3(7, .6f, 7), new Vector3(0, .3f, 0), mats.concrete, true, true);
            for (int i = 0; i < 3; i++)
                MeshKit.Block(g, "Step", new Vector3(2.4f, .2f, .4f), new Vector3(0, .1f + i * .2f, -3.7f + i * .4f), mats.concrete, false, true);
            MeshKit.Block(g, "Sanctum", new Vector3(3.6f, 3.2f, 3.6f), new Vector3(0, 2.2f, .6f), paint, true, true);
            MeshKit.Block(g, "Doorway", new Vector3(1, 1.9f, .05f), new Vector3(0, 1.55f, -1.22f), mats.interior, false, true);
            MeshKit.Block(g, "Porch", new Vector3(3.2f, .15f, 1.6f), new Vector3(0, 3, -1.9f), paint, false, true);
            foreach (float x in new[] { -1.4f, 1.4f })
                MeshKit.Cyl(g, "PorchPillar", .12f, 2.4f, new Vector3(x, .6f, -2.5f), paint, false);
            // Shikhara: tiers narrowing upward, every other one turned.
            float y = 3.8f;
            // Nine tiers starting at y 3.8, the sanctum top. As t = i/9 rises, each tier narrows
            // from 3.4 toward 0.7 and shortens from 0.7 toward 0.45. Each starts at 90% of the
            // previous tier's height, so the tiers overlap.
            for (int i = 0; i < 9; i++)
            {
                float t = i / 9f;
                float size = Mathf.Lerp(3.4f, .7f, t);
                float tierH = Mathf.Lerp(.7f, .45f, t);
                // Odd tiers are turned 45·(1 − t) degrees, for example 40° for tier 1 and 10° for
                // tier 7.
                MeshKit.Block(g, "Shikhara", new Vector3(size, tierH, size), new Vector3(0, y + tierH / 2, .6f), paint, false, true).transform.localRotation = Quaternion.Euler(0, i % 2 == 0 ? 0 : 45 * (1 - t), 0);
                y += tierH * .9f;
            }
            MeshKit.Part(g, "Amalaka", MeshKit.Sphere(), paint, new Vector3(0, y + .15f, .6f), new Vector3(.9f, .35f, .9f), false, true);
            MeshKit.Part(g, "Kalash", MeshKit.Sphere(), mats.goods[2], new Vector3(0, y + .55f, .6f), new Vector3(.35f, .45f, .35f), false, true);
            MeshKit.Cyl(g, "FlagPole", .03f, 2.2f, new Vector3(.3f, y + .3f, .6f), mats.bark, false);
            var pivot = new GameObject("FlagPivot").transform;
            // The flag pivot lives under liveRoot, where g's scale does not apply, so its position
            // and the flag's size are multiplied by s by hand to meet the pole top.
            pivot.SetParent(liveRoot, false);
            pivot.localPosition = p + new Vector3(.3f * s, (y + 2.4f) * s, .6f * s);
            MeshKit.Block(pivot, "Flag", new Vector3(1.1f * s, .55f * s, .01f), new Vector3(.55f * s, -.28f * s, 0), mats.tarpOrange, false, true);
            pivot.gameObject.AddComponent<Sway>().amplitude = 10;
        }

        /// <summary>
        /// Small kiosk: three full walls, a low front with a framed opening and a counter, a
        /// sloping tin roof with a thatch fringe, and jars and a scale on the counter. It also gets
        /// hanging packets, an optional shopkeeper model and a buy point.
        /// </summary>
        void Gumti(Vector3 p)
        {
            var g = new GameObject("Gumti").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            var white = mats.limewash ? mats.limewash : mats.white;
            var blue = mats.blueWash ? mats.blueWash : mats.goods[1];
            MeshKit.Block(g, "Back", new Vector3(2.6f, 2.6f, .15f), new Vector3(0, 1.3f, 1), white, true, true);
            MeshKit.Block(g, "SideL", new Vector3(.15f, 2.6f, 2.15f), new Vector3(-1.25f, 1.3f, 0), white, true, true);
            MeshKit.Block(g, "SideR", new Vector3(.15f, 2.6f, 2.15f), new Vector3(1.25f, 1.3f, 0), white, true, true);
            MeshKit.Block(g, "FrontLow", new Vector3(2.6f, .95f, .15f), new Vector3(0, .475f, -1), white, true, true);
            MeshKit.Block(g, "FrontTop", new Vector3(2.6f, .45f, .15f), new Vector3(0, 2.38f, -1), white, false, true);
            MeshKit.Block(g, "Inside", new Vector3(2.35f, 2.5f, .05f), new Vector3(0, 1.3f, .9f), mats.goods[3], false, true);
            MeshKit.Block(g, "FrameL", new Vector3(.12f, 1.25f, .18f), new Vector3(-.9f, 1.57f, -1.02f), blue, false, true);
            MeshKit.Block(g, "FrameR", new Vector3(.12f, 1.25f, .18f), new Vector3(.9f, 1.57f, -1.02f), blue, false, true);
            MeshKit.Block(g, "FrameTop", new Vector3(1.9f, .12f, .18f), new Vector3(0, 2.15f, -1.02f), blue, false, true);
            MeshKit.Block(g, "Counter", new Vector3(2, .08f, .55f), new Vector3(0, .99f, -.9f), blue, false, true);
            MeshKit.Block(g, "Roof", new Vector3(3.2f, .04f, 3), new Vector3(0, 2.75f, -.2f), mats.tinSheet ? mats.tinSheet : mats.shutter, false, true).transform.localRotation = Quaternion.Euler(-6, 0, 0);
            MeshKit.Block(g, "Thatch", new Vector3(3.2f, .25f, .6f), new Vector3(0, 2.6f, -1.55f), mats.thatch ? mats.thatch : mats.bark, false, true);
            // Four jars across the counter; their lids alternate between two goods colours.
            var jarX = new[] { -.65f, -.3f, .1f, .45f };
            for (int i = 0; i < jarX.Length; i++)
            {
                MeshKit.Cyl(g, "Jar", .11f, .28f, new Vector3(jarX[i], 1.03f, -.85f), Pick(mats.goods), false);
                MeshKit.Cyl(g, "JarLid", .115f, .04f, new Vector3(jarX[i], 1.31f, -.85f), mats.goods[i % 2 == 0 ? 2 : 1], false);
            }
            MeshKit.Cyl(g, "ScalePan", .2f, .05f, new Vector3(.75f, 1.12f, -.85f), mats.steel ? mats.steel : mats.metal, false);
            MeshKit.Block(g, "ScaleBase", new Vector3(.25f, .1f, .2f), new Vector3(.75f, 1.08f, -.85f), mats.metal, false, true);
            // Packets are hung only when mats.packets has entries; indices wrap with %, so any
            // array length works.
            if (mats.packets != null && mats.packets.Length != 0)
            {
                for (int i = 0; i < 6; i++)          // strips of packets hanging at both sides of the opening
                {
                    // Three strips on each side of the opening: x −1.12, −0.99 and −0.86, and
                    // 0.86, 0.99 and 1.12.
                    float x = i < 3 ? -1.12f + i * .13f : .86f + (i - 3) * .13f;
                    MeshKit.Part(g, "Packets", Quad(), mats.packets[i % mats.packets.Length], new Vector3(x, 1.4f, -1.12f), new Vector3(.14f, 1.12f, 1), false, false);
                }
                for (int i = 0; i < 5; i++)
                    MeshKit.Part(g, "Packets", Quad(), mats.packets[(i + 1) % mats.packets.Length], new Vector3(-.6f + i * .3f, 1.85f, -.95f), new Vector3(.14f, .56f, 1), false, false);
            }
            Npc vendor = null;
            // The shopkeeper is created only when props exists and has a chaiwala model; otherwise
            // vendor stays null.
            if (props && props.chaiwalaModel)
            {
                var keeper = new GameObject("Dukandar").transform;
                keeper.SetParent(liveRoot, false);
                // The keeper stands just behind the counter under liveRoot, turned 180° to face −z
                // out through the opening.
                keeper.localPosition = p + new Vector3(0, 0, .3f);
                keeper.localRotation = Quaternion.Euler(0, 180, 0);
                var model = Instantiate(props.chaiwalaModel, keeper);
                var anim = model.GetComponent<Animator>();
                // An Animator is added when the model lacks one, then given props.npcController.
                // Root motion is off, so the animation clips do not move the keeper.
                if (!anim) anim = model.AddComponent<Animator>();
                anim.runtimeAnimatorController = props.npcController;
                anim.applyRootMotion = false;
                if (props.chaiwalaIsStandIn)
                    foreach (var rend in model.GetComponentsInChildren<Renderer>())
                        foreach (var mat in rend.materials)
                        {
                            string n = mat.name.ToLowerInvariant();
                            if (n.Contains("top")) mat.SetColor("_BaseColor", new Color(.95f, .92f, .85f));
                            else if (n.Contains("bottom")) mat.SetColor("_BaseColor", new Color(.4f, .38f, .32f));
                            else if (n.Contains("hair")) mat.SetColor("_BaseColor", new Color(.12f, .1f, .08f));
                        }
                // The Npc goes on the keeper object and gets the animator, a target height and
                // three lines.
                vendor = keeper.gameObject.AddComponent<Npc>();
                vendor.animator = anim;
                vendor.targetHeight = 1.66f;
                vendor.lines = new[] { "Dukandar: Ka chahi? Namkeen, toffee, sab hai.", "Dukandar: Le jaiye, taza maal hai!", "Dukandar: Paanch rupaiya, ekdam sasta." };
            }
            // Buy point 1.75 in front of the kiosk with yaw 0. Its vendor field is set to the
            // keeper, or stays null without one.
            Use(g, "GumtiCounter", new Vector3(0, 0, -1.75f), 0, "Buy namkeen", 5, 2, 4.5f, "Kurkura namkeen! Mazaa aa gaya.", 1.8f, null).vendor = vendor;
        }

        /// <summary>
        /// Converts an XZ Vector2 (x, z) into a Vector3 at height y.
        /// </summary>
        static Vector3 V(Vector2 p, float y = 0f) => new Vector3(p.x, y, p.y);

        /// <summary>
        /// The ground, fields and highway come first, then the road list, which must be complete
        /// before anything calls OnAnyRoad. Landmarks reserve footprints before houses fill in
        /// along the lanes and in the infill area. Vegetation runs after the houses so it can avoid
        /// their footprints.
        /// </summary>
        void BuildRealLayout()
        {
            var cement = mats.laneCement ? mats.laneCement : mats.concrete;
            var gravel = mats.gravel ? mats.gravel : mats.ground;
            // Paths are 4 m wide, in mud or gravel, and never get houses or wires.
            void Path(string n, Vector2[] pts) => roads.Add(new Road { name = n, half = 2f, mat = mats.mud ? mats.mud : gravel, houses = false, pts = pts });
            // A 900 × 900 ground centred at z 150, so it reaches from z −300 to 600 around the
            // village.
            MeshKit.Block(staticRoot, "Ground", new Vector3(900, .2f, 900), new Vector3(0, -.1f, 150), mats.villageGround ? mats.villageGround : mats.ground, true, false);
            LayoutFields();
            Highway();
            // roads[0], the village road running from the highway to z 155; HighwayPoles and
            // LayoutVegetation depend on it being first.
            roads.Add(new Road { name = "Village road", half = 3f, mat = gravel, houses = false, pts = new[] { new Vector2(-2.5f, 4.5f), new Vector2(-2.5f, 12.5f), new Vector2(3, 45), new Vector2(-1, 90), new Vector2(4, 125), new Vector2(2, 155) } });
            Path("Baithak path", new[] { new Vector2(3, 45), new Vector2(-20, 42), new Vector2(-46, 34) });
            Path("Panchayat path", new[] { new Vector2(4, 125), new Vector2(-14, 127), new Vector2(-29, 128.5f) });
            Path("Pond path", new[] { new Vector2(2, 160), new Vector2(-28, 168), new Vector2(-58, 160), new Vector2(-66, 154) });
            Path("Temple path", new[] { new Vector2(-3, 192), new Vector2(-22, 186), new Vector2(-34, 179) });
            Path("Maidan path", new[] { new Vector2(88, 250), new Vector2(86, 262) });
            Path("West loop", new[] { new Vector2(-96, 199), new Vector2(-98, 150), new Vector2(-86, 100), new Vector2(-62, 62), new Vector2(-30, 52), new Vector2(3, 50) });
            Path("East loop", new[] { new Vector2(92, 194), new Vector2(78, 140), new Vector2(58, 95), new Vector2(30, 70), new Vector2(1, 66) });
            // The main lane continues the village road from (2, 155). It and the lanes after it
            // are the only roads that get houses.
            roads.Add(new Road { name = "Main lane", half = 2.2f, mat = cement, houses = true, pts = new[] { new Vector2(2, 155), new Vector2(-3, 195), new Vector2(2, 235), new Vector2(-4, 278) } });
            roads.Add(new Road { name = "East lane", half = 1.8f, mat = cement, houses = true, pts = new[] { new Vector2(2, 172), new Vector2(45, 179), new Vector2(92, 194) } });
            roads.Add(new Road { name = "West lane", half = 1.8f, mat = cement, houses = true, pts = new[] { new Vector2(-2, 207), new Vector2(-45, 212), new Vector2(-96, 199) } });
            roads.Add(new Road { name = "Pradhan gali", half = LaneHalf, mat = cement, houses = true, pts = new[] { new Vector2(-45, 212), new Vector2(-50, 228), new Vector2(-54, 241) } });
            roads.Add(new Road { name = "North-east lane", half = 1.8f, mat = cement, houses = true, pts = new[] { new Vector2(1, 248), new Vector2(48, 258), new Vector2(88, 250) } });
            // Every road, house-bearing or not, is paved here before anything is placed beside it.
            foreach (var r in roads) Pave(r);

            // Landmarks first, so the houses fill in around them.
            Placed(new Vector3(28.5f, 0, 7.8f), 0, 7, 3.2f, v => BusStop(v + new Vector3(0, 0, -.8f)));
            Placed(new Vector3(-7.2f, 0, 15), 0, 2.4f, 1, v => WelcomeSign(v));
            Placed(new Vector3(-53, 0, 30.5f), 0, 6.5f, 5, v => NeemChabutra(v));
            Placed(new Vector3(-36, 0, 40.5f), 0, 8, 8, v => KhaatTree(v));
            // Planner rotation 90 gives the office yaw −90 inside Placed. Its 14 × 8 footprint
            // grows to 17 × 11 with the 1.5 m margin on each side.
            Placed(new Vector3(-37.5f, 0, 128.5f), 90, 14, 8, v => PanchayatOffice(v + new Vector3(-.25f, 0, -3)));
            Placed(new Vector3(-43, 0, 157.9f), -90, 13.5f, 7, v => WaterTank(v + new Vector3(-3.6f, 0, 0)));
            Placed(new Vector3(-18.5f, 0, 131), 0, 1.6f, 1.6f, v => HandPump(v));
            Placed(new Vector3(-37.5f, 0, 184.5f), 0, 7, 7, v => Temple(v, .75f, mats.templeRed ? mats.templeRed : mats.pinkWash));
            Placed(new Vector3(-77.5f, 0, 86.5f), 0, 14, 3, v => DungCakes(v + new Vector3(-6.5f, 0, 0)));
            Placed(new Vector3(-74, 0, 148), 0, 22, 15, v => Pond(v));
            Placed(new Vector3(-69, 0, 178), 90, 8, 7, v => StiltHouse(v, 0));
            Placed(new Vector3(6, 0, 214.5f), 0, 2.6f, 2.4f, v => Gumti(v));
            Placed(new Vector3(-54.5f, 0, 251.5f), 15, 17, 16, v => PradhanHouse(v));
            // Chai stall with rotation 195 and frontPlusZ, so its yaw is 180 − 195 = −15.
            Placed(new Vector3(12, 0, 166.5f), 195, 4.5f, 6, v => ChaiStall(v), true);
            Placed(new Vector3(48.5f, 0, 162), 325, 2.2f, 1.2f, v => Charpai(staticRoot, v, 0));
            // Cricket ground with a 40 × 30 footprint, the size of its scaled outfield.
            Placed(new Vector3(81.5f, 0, 276.5f), 0, 40, 30, v => CricketGround(v));

            // Houses come only after every landmark has a footprint, so the lanes skip those
            // spots.
            foreach (var r in roads)
                if (r.houses) HousesAlong(r);
            // 420 attempts in x −105 to 105 and z 158 to 293, the northern part of the village
            // around the lanes.
            Infill(new Rect(-105, 158, 210, 135), 420);
            // Reports the houses placed by both passes and the HousesAlong rejection counts.
            Debug.Log($"[Village] houses placed {placed}, skipped: gap {rejGap}, overlap {rejOverlap}, road {rejRoad}");
            LaneWires();
            LayoutVegetation();
            HighwayPoles();
            // Markers are added after Placed has restored liveRoot, so they are not turned with
            // any landmark frame.
            Marker(new Vector3(28.5f, 0, 7.8f), "Bus stop", new Color(.2f, .55f, 1f));
            Marker(new Vector3(-37.5f, 0, 128.5f), "Panchayat office", new Color(1f, .8f, .2f));
            Marker(new Vector3(-54.5f, 0, 251.5f), "Pradhan ji ka ghar", new Color(1f, .35f, .3f));
            Marker(new Vector3(-37.5f, 0, 184.5f), "Mandir", new Color(1f, .5f, .1f));
            Marker(new Vector3(-43, 0, 161.5f), "Paani tanki", new Color(.7f, .85f, 1f));
            Marker(new Vector3(-53, 0, 30.5f), "Neem chabutra", new Color(.4f, .85f, .4f));
            Marker(new Vector3(-36, 0, 40.5f), "Khatiya baithak", new Color(.4f, .85f, .4f));
            Marker(new Vector3(6, 0, 214.5f), "Gumti dukaan", new Color(.9f, .4f, .9f));
            Marker(new Vector3(12, 0, 166.5f), "Chai dukaan", new Color(.95f, .55f, .2f));
            Marker(new Vector3(-74, 0, 148), "Talaab", new Color(.4f, .7f, .9f));
            Marker(new Vector3(81.5f, 0, 276.5f), "Cricket maidan", new Color(.5f, 1f, .5f));
        }

        /// <summary>Builds a landmark in its own rotated frame and reserves its footprint (plus a margin) against houses and trees.</summary>
        void Placed(Vector3 p, float plannerRot, float w, float d, System.Action<Vector3> build, bool frontPlusZ = false)
        {
            // Yaw is the negated planner rotation, plus 180 for builders whose front faces +z. For
            // example, rotation 90 gives −90, and 195 with frontPlusZ gives −15.
            float yaw = (frontPlusZ ? 180f : 0f) - plannerRot;
            // Two matching frames at p with that yaw, one under staticRoot and one under liveRoot,
            // so the static and live parts of the landmark turn together.
            var frame = new GameObject("Placed").transform;
            frame.SetParent(staticRoot, false);
            frame.localPosition = p;
            frame.localRotation = Quaternion.Euler(0, yaw, 0);
            var liveFrame = new GameObject("PlacedLive").transform;
            liveFrame.SetParent(liveRoot, false);
            liveFrame.localPosition = p;
            liveFrame.localRotation = Quaternion.Euler(0, yaw, 0);
            // The builder sees these frames as staticRoot and liveRoot and is handed the origin,
            // so its own coordinates are local to the footprint.
            var oldStatic = staticRoot;
            var oldLive = liveRoot;
            staticRoot = frame;
            liveRoot = liveFrame;
            // Reserve calls from inside the builder are ignored; the footprint added below
            // replaces them.
            suppressReserve = true;
            // The finally block restores both roots and the flag even if the builder throws, so
            // later building does not stay inside this frame.
            try
            {
                build(Vector3.zero);
            }
            finally
            {
                staticRoot = oldStatic;
                liveRoot = oldLive;
                suppressReserve = false;
            }
            var rot = Quaternion.Euler(0, yaw, 0);
            // Maps a point in the frame to XZ by rotating it and offsetting by p, the same
            // transform as the frames.
            Vector2 C(float x, float z)
            {
                var pt = p + rot * new Vector3(x, 0, z);
                return new Vector2(pt.x, pt.z);
            }
            // 1.5 m of margin per side, so a 7 × 3.2 bus stop footprint becomes a 10 × 6.2 quad.
            float hw = w / 2 + 1.5f, hd = d / 2 + 1.5f;
            // Corners run in order around the rectangle, as Overlap needs.
            footprints.Add(new[] { C(-hw, -hd), C(hw, -hd), C(hw, hd), C(-hw, hd) });
        }

        /// <summary>
        /// Oval outfield from a unit cylinder scaled to 40 × 30, a 3 × 20.1 pitch, and a crease
        /// with three stumps at each end.
        /// </summary>
        void CricketGround(Vector3 p)
        {
            var g = new GameObject("CricketGround").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            var outfield = MeshKit.Cyl(g, "Outfield", 1, .03f, Vector3.zero, mats.cropGreen ? mats.cropGreen : mats.leaves[1], false);
            outfield.transform.localScale = new Vector3(40, .015f, 30);
            outfield.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            MeshKit.Block(g, "Pitch", new Vector3(3, .04f, 20.1f), new Vector3(0, .045f, 0), mats.mud ? mats.mud : mats.ground, false, false);
            foreach (float z in new[] { -8.8f, 8.8f })
            {
                // Each crease lies 1.2 toward the centre from its stump line: at z ±7.6 for stumps
                // at ±8.8.
                MeshKit.Block(g, "Crease", new Vector3(2.6f, .005f, .06f), new Vector3(0, .07f, z + Mathf.Sign(z) * -1.2f), mats.white, false, false);
                foreach (float x in new[] { -.11f, 0f, .11f })
                    MeshKit.Cyl(g, "Stump", .018f, .71f, new Vector3(x, .06f, z), mats.white, false);
            }
        }

        /// <summary>
        /// Adds a MapMarker with the label and colour on a child of liveRoot at p.
        /// </summary>
        void Marker(Vector3 p, string label, Color c)
        {
            var go = new GameObject("Marker " + label);
            go.transform.SetParent(liveRoot, false);
            go.transform.localPosition = p;
            var marker = go.AddComponent<MapMarker>();
            marker.label = label;
            marker.color = c;
        }

        /// <summary>
        /// Reserves an axis-aligned rectangle from (x0, z0) to (x1, z1) unless a Placed build is
        /// running.
        /// </summary>
        void Reserve(float x0, float z0, float x1, float z1)
        {
            // Every Reserve call in this class comes from a builder run through Placed, so this
            // early return is taken on each of them.
            if (suppressReserve) return;
            footprints.Add(new[] { new Vector2(x0, z0), new Vector2(x1, z0), new Vector2(x1, z1), new Vector2(x0, z1) });
        }

        /// <summary>
        /// Asphalt highway along x at z 0, 7.4 wide and 520 long, with gravel shoulders, edge
        /// lines, centre dashes and two milestones.
        /// </summary>
        void Highway()
        {
            var asphalt = mats.highway ? mats.highway : mats.road;
            var shoulder = mats.gravel ? mats.gravel : mats.ground;
            MeshKit.Block(staticRoot, "Highway", new Vector3(520, .08f, 7.4f), new Vector3(0, .04f, 0), asphalt, false, false);
            foreach (float s in new[] { -1f, 1f })
            {
                // Shoulders centred at z ±4.9 and 2.4 wide, running from the asphalt edge at 3.7
                // out to 6.1; the edge lines are at ±3.5.
                MeshKit.Block(staticRoot, "Shoulder", new Vector3(520, .05f, 2.4f), new Vector3(0, .025f, s * 4.9f), shoulder, false, false);
                MeshKit.Block(staticRoot, "EdgeLine", new Vector3(520, .005f, .12f), new Vector3(0, .085f, s * 3.5f), mats.white, false, false);
            }
            // Dashes every 9 m from x −258, 58 of them, each 4.5 long, so half dash and half gap.
            for (float x = -258; x < 258; x += 9)
                MeshKit.Block(staticRoot, "CentreDash", new Vector3(4.5f, .005f, .12f), new Vector3(x, .085f, 0), mats.white, false, false);
            // Milestones at x −120 and 90, at z 6.8, just past the +z shoulder.
            foreach (float x in new[] { -120f, 90f })
            {
                MeshKit.Block(staticRoot, "Milestone", new Vector3(.4f, .7f, .2f), new Vector3(x, .35f, 6.8f), mats.white, true, true);
                MeshKit.Part(staticRoot, "MilestoneTop", MeshKit.Sphere(), mats.goods[2], new Vector3(x, .72f, 6.8f), new Vector3(.4f, .3f, .2f), false, true);
            }
        }

        /// <summary>
        /// Lays each polyline segment as a flat strip turned along it, plus a round disc at each
        /// segment's end point to fill the wedge gaps at bends; the first point gets no disc.
        /// </summary>
        void Pave(Road r)
        {
            for (int i = 0; i < r.pts.Length - 1; i++)
            {
                var a = r.pts[i];
                var b = r.pts[i + 1];
                var d = b - a;
                // The strip is as long as the segment and centred at its midpoint; LookRotation
                // along the XZ direction aligns its z axis with the segment.
                MeshKit.Block(staticRoot, r.name, new Vector3(r.half * 2, .06f, d.magnitude), V((a + b) / 2, .03f), r.mat, false, false).transform.localRotation = Quaternion.LookRotation(V(d.normalized));
                MeshKit.Cyl(staticRoot, r.name + " joint", r.half, .06f, V(b), r.mat, false).GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>
        /// Distance from p to the segment a–b. The projection parameter t is clamped to [0, 1], so
        /// points beyond either end measure to that end.
        /// </summary>
        static float SegDist(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            // For example, p (0, 10), a (0, 0) and b (0, 4) give t 2.5, clamped to 1, so the
            // distance is 6.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector2.Distance(p, a + ab * t);
        }

        /// <summary>
        /// True when p is within margin of the highway or within its half-width plus margin of any
        /// road; a negative margin shrinks the test.
        /// </summary>
        bool OnAnyRoad(Vector2 p, float margin)
        {
            // The highway is the band |z| < 6.5 around the centre line, 0.4 past the outer edge of
            // the shoulders at 6.1.
            if (Mathf.Abs(p.y) < 6.5f + margin) return true;     // the highway
            foreach (var r in roads)
                for (int i = 0; i < r.pts.Length - 1; i++)
                    if (SegDist(p, r.pts[i], r.pts[i + 1]) < r.half + margin) return true;
            return false;
        }

        /// <summary>Separating-axis test for two convex quads.</summary>
        static bool Overlap(Vector2[] a, Vector2[] b)
        {
            // Each edge of both quads supplies a normal as a test axis; the quads are apart as
            // soon as one axis separates their projections.
            foreach (var poly in new[] { a, b })
                for (int i = 0; i < 4; i++)
                {
                    var edge = poly[(i + 1) % 4] - poly[i];
                    // Perpendicular of the edge. It need not be normalised, because both quads are
                    // projected onto the same axis and only compared with each other.
                    var axis = new Vector2(-edge.y, edge.x);
                    float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
                    foreach (var v in a)
                    {
                        float d = Vector2.Dot(v, axis);
                        minA = Mathf.Min(minA, d);
                        maxA = Mathf.Max(maxA, d);
                    }
                    foreach (var v in b)
                    {
                        float d = Vector2.Dot(v, axis);
                        minB = Mathf.Min(minB, d);
                        maxB = Mathf.Max(maxB, d);
                    }
                    // Touching projections count as separated, so quads that share an edge do not
                    // overlap, and houses can stand wall to wall.
                    if (maxA <= minB || maxB <= minA) return false;
                }
            // None of the eight axes separates them, so the quads overlap.
            return true;
        }

        /// <summary>
        /// Lines one road with houses, segment by segment. For each segment a frame is set at its
        /// start with local x along it, and houses are tried on both sides, packed from 3.5 m in
        /// until one would pass 2 m from the end.
        /// </summary>
        void HousesAlong(Road r)
        {
            for (int s = 0; s < r.pts.Length - 1; s++)
            {
                var a = r.pts[s];
                var d = r.pts[s + 1] - a;
                float len = d.magnitude;
                // Unit direction; the segment length is the divisor, so consecutive polyline
                // points must differ.
                var dir = d / len;
                // This yaw makes the frame's local +x point along the segment: an Euler yaw θ maps
                // x to (cos θ, −sin θ) in XZ, and θ = atan2(−dz, dx) gives (dx, dz).
                float yaw = Mathf.Atan2(-dir.y, dir.x) * Mathf.Rad2Deg;
                var frame = new GameObject(r.name + " houses").transform;
                // Turns a point in the segment frame into XZ through the frame transform; it is
                // only called after the frame has been positioned.
                Vector2 Lw(float lx, float lz)
                {
                    var pt = frame.TransformPoint(new Vector3(lx, 0, lz));
                    return new Vector2(pt.x, pt.z);
                }
                frame.SetParent(staticRoot, false);
                frame.localPosition = V(a);
                frame.localRotation = Quaternion.Euler(0, yaw, 0);
                // LaneHouse reads houseParent, so the houses built below land in this segment's
                // frame.
                houseParent = frame;
                for (int side = -1; side <= 1; side += 2)
                {
                    // x is the distance along the segment. For example, a 40.3 m segment tries
                    // plots while x < 36.8 and stops once a plot would end past 38.3.
                    float x = 3.5f;
                    while (x < len - 3.5f)
                    {
                        float w = R(4.5f, 8f);
                        float depth = R(7, 8.5f);
                        if (x + w > len - 2) break;
                        // near is the facade line just past the road edge and far is the back
                        // wall, on side ±1; local z runs across the road.
                        float near = side * (r.half + .05f);
                        float far = side * (r.half + .05f + depth);
                        var quad = new[] { Lw(x, near), Lw(x + w, near), Lw(x + w, far), Lw(x, far) };
                        // When Chance(.06f) holds, a gap is left, but the plot's length is still
                        // used up.
                        bool ok = !Chance(.06f);
                        if (!ok) rejGap++;
                        // Otherwise the plot must miss every footprint so far, including houses
                        // just placed on this road.
                        if (ok)
                            foreach (var f in footprints)
                                if (Overlap(quad, f)) { ok = false; rejOverlap++; break; }
                        if (ok)
                        {
                            // The back corners and the centre are tested against all roads with a
                            // margin of −0.1, so a house whose rear reaches another road is
                            // refused. The front corners sit on this road's own edge and are not
                            // tested.
                            var mid = (quad[0] + quad[2]) / 2;
                            if (OnAnyRoad(quad[2], -.1f) || OnAnyRoad(quad[3], -.1f) || OnAnyRoad(mid, -.1f)) { ok = false; rejRoad++; }
                        }
                        if (ok)
                        {
                            placed++;
                            // In the frame the lane line is z 0 and the half-width is the road's
                            // own, so the facade lands on near, matching the quad.
                            LaneHouse(x, w, 0, side, depth, r.half);
                            // The accepted quad becomes a footprint for later plots and later
                            // passes.
                            footprints.Add(quad);
                        }
                        // The next plot starts where this one ended, plus R(0, .2f), whether or
                        // not a house was built.
                        x += w + R(0, .2f);
                    }
                }
                // Reset so that later LaneHouse calls do not land in this frame.
                houseParent = null;
            }
        }

        /// <summary>Random houses in the leftover ground, each facing the nearest road.</summary>
        void Infill(Rect area, int attempts)
        {
            // Each attempt picks a point in the area and finds the nearest point on any road. It
            // builds a house centred on the picked point, turned toward that road, only if it
            // clears every footprint and road.
            for (int i = 0; i < attempts; i++)
            {
                var c = new Vector2(R(area.xMin, area.xMax), R(area.yMin, area.yMax));
                var nearest = c;
                float best = float.MaxValue;
                foreach (var road in roads)
                    for (int s = 0; s < road.pts.Length - 1; s++)
                    {
                        var a = road.pts[s];
                        var ab = road.pts[s + 1] - a;
                        // Same clamped projection as SegDist, but keeping the closest point itself
                        // rather than just its distance.
                        var q = a + ab * Mathf.Clamp01(Vector2.Dot(c - a, ab) / ab.sqrMagnitude);
                        float dist = Vector2.Distance(c, q);
                        if (dist < best) { best = dist; nearest = q; }
                    }
                // Points more than 45 m from every road are skipped.
                if (best > 45) continue;
                var toRoad = (nearest - c).normalized;
                float w = R(5, 8.5f);
                float depth = R(6.5f, 9);
                var frame = new GameObject("Infill house").transform;
                Vector2 Lw(float lx, float lz)
                {
                    var pt = frame.TransformPoint(new Vector3(lx, 0, lz));
                    return new Vector2(pt.x, pt.z);
                }
                frame.SetParent(staticRoot, false);
                frame.localPosition = V(c);
                // Local +z points away from the road, so the facade on the −z side faces it.
                frame.localRotation = Quaternion.LookRotation(V(-toRoad));
                // Quad centred on c: w along the facade and depth back from it.
                var quad = new[] { Lw(-w / 2, -depth / 2), Lw(w / 2, -depth / 2), Lw(w / 2, depth / 2), Lw(-w / 2, depth / 2) };
                bool ok = true;
                foreach (var f in footprints)
                    if (Overlap(quad, f)) { ok = false; break; }
                // Each corner must stay 0.6 beyond any road edge, and the centre 1 m.
                if (ok)
                    foreach (var corner in quad)
                        if (OnAnyRoad(corner, .6f)) { ok = false; break; }
                if (ok && OnAnyRoad(c, 1)) ok = false;
                if (!ok)
                {
                    // A rejected attempt has already created its frame, so the frame is destroyed.
                    Destroy(frame.gameObject);
                    continue;
                }
                houseParent = frame;
                // Lane line −depth/2 − 0.06 with half-width 0.01 puts the facade at −depth/2 and
                // the body centre at 0, filling the tested quad exactly.
                LaneHouse(-w / 2, w, -depth / 2 - .06f, 1, depth, .01f);
                houseParent = null;
                // Added only after the house is built, so the remaining attempts avoid it.
                footprints.Add(quad);
                placed++;
            }
        }

        /// <summary>
        /// Only house roads get wires. Each segment is split into pieces about 18 m long, and each
        /// wire runs from one side of the lane at the middle of a piece to the other side one piece
        /// further on.
        /// </summary>
        void LaneWires()
        {
            foreach (var r in roads)
            {
                if (!r.houses) continue;
                for (int s = 0; s < r.pts.Length - 1; s++)
                {
                    var a = r.pts[s];
                    var b = r.pts[s + 1];
                    // off is the left-hand normal, scaled to 0.3 past the road edge.
                    var off = new Vector2(-(b - a).y, (b - a).x).normalized * (r.half + .3f);
                    // At least one wire per segment; a 40 m segment gets round(2.2) = 2.
                    int n = Mathf.Max(1, Mathf.RoundToInt((b - a).magnitude / 18f));
                    for (int i = 0; i < n; i++)          // wires zig-zag across the lane
                    {
                        // p1 lies one piece beyond p0, so the last wire of a segment ends past the
                        // segment's end point, at t = (n + 0.5)/n.
                        var p0 = Vector2.Lerp(a, b, (i + .5f) / n);
                        var p1 = Vector2.Lerp(a, b, (i + 1.5f) / n);
                        Wire(V(p0 + off, 5.6f), V(p1 - off, 5.4f), R(.4f, .9f), .012f);
                    }
                }
            }
        }

        /// <summary>
        /// Shelter with a plinth, four pillars, a roof, a back wall and a bench with two sit
        /// points, plus a bamboo scaffold on its +x side, a drum and a stop sign.
        /// </summary>
        void BusStop(Vector3 p)
        {
            var g = new GameObject("BusStop").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            var wall = mats.panchayatWall ? mats.panchayatWall : mats.concrete;
            MeshKit.Block(g, "Plinth", new Vector3(7, .3f, 3.2f), new Vector3(0, .15f, .8f), mats.concrete, true, true);
            foreach (float x in new[] { -3.2f, 3.2f })
                foreach (float z in new[] { -.6f, 2.2f })
                    MeshKit.Block(g, "Pillar", new Vector3(.35f, 2.8f, .35f), new Vector3(x, 1.7f, z), wall, true, true);
            MeshKit.Block(g, "Roof", new Vector3(7.6f, .2f, 3.8f), new Vector3(0, 3.2f, .8f), mats.concrete, false, true);
            MeshKit.Block(g, "BackWall", new Vector3(6.4f, 1.3f, .2f), new Vector3(0, .95f, 2.3f), wall, true, true);
            MeshKit.Block(g, "Bench", new Vector3(5.2f, .12f, .5f), new Vector3(0, .75f, 1.85f), mats.concrete, false, true);
            PropSet.FurnitureBox(g, new Vector3(0, .555f, 1.85f), new Vector3(5.2f, .51f, .5f), false);
            Use(g, "BusStopBench", new Vector3(-1, .34f, 1.8f), 180, "Sit at the bus stop", 0, 4, 0f, null, 1.4f, null);
            Use(g, "BusStopBench", new Vector3(1, .34f, 1.8f), 180, "Sit at the bus stop", 0, 4, 0f, null, 1.4f, null);
            // Bamboo scaffold beside the shelter.
            var bamboo = mats.bark;
            // Scaffold corners outlining a 1.1 × 2.4 rectangle beside the shelter; the uprights
            // are 4.2 tall.
            var corners = new[] { new Vector3(3.9f, 0, -.4f), new Vector3(5, 0, -.4f), new Vector3(5, 0, 2), new Vector3(3.9f, 0, 2) };
            foreach (var c in corners)
                MeshKit.Strut(g, "Bamboo", c, c + Vector3.up * 4.2f, .045f, bamboo);
            // Ties at 1.05 m, 2.1 m and 3.15 m go round all four sides, joining corner i to corner
            // i + 1 with wrap-around.
            for (int level = 1; level <= 3; level++)
            {
                var up = Vector3.up * (level * 1.05f);
                for (int i = 0; i < 4; i++)
                    MeshKit.Strut(g, "BambooTie", corners[i] + up, corners[(i + 1) % 4] + up, .035f, bamboo);
            }
            // One diagonal brace on the x 3.9 side, from low at z −0.4 to high at z 2.
            MeshKit.Strut(g, "BambooBrace", corners[0] + Vector3.up * .3f, corners[3] + Vector3.up * 3.15f, .03f, bamboo);
            MeshKit.Cyl(g, "Drum", .3f, .9f, new Vector3(4.8f, 0, 2.6f), mats.goods[1], true);
            MeshKit.Block(g, "StopSign", new Vector3(.6f, .45f, .04f), new Vector3(-4.2f, 2.2f, -1.2f), mats.goods[1], false, true);
            MeshKit.Cyl(g, "StopSignPole", .04f, 2, new Vector3(-4.2f, 0, -1.2f), mats.metal, false);
        }

        /// <summary>
        /// Two-pole board, with the village_welcome face on it when that material is found.
        /// </summary>
        void WelcomeSign(Vector3 p)
        {
            var g = new GameObject("WelcomeSign").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            foreach (float x in new[] { -.9f, .9f })
                MeshKit.Cyl(g, "Pole", .05f, 2.6f, new Vector3(x, 0, 0), mats.metal, true);
            MeshKit.Block(g, "Board", new Vector3(2, 1.25f, .05f), new Vector3(0, 2.2f, .03f), mats.goods[3], false, true);
            var m = Sign("village_welcome");
            if (m) MeshKit.Part(g, "Welcome", Quad(), m, new Vector3(0, 2.2f, -.01f), new Vector3(1.95f, 1.2f, 1), false, false);
        }

        /// <summary>
        /// Brick platform with steps, a small shrine, a 13 m tree growing from its top and two sit
        /// points.
        /// </summary>
        void NeemChabutra(Vector3 p)
        {
            var g = new GameObject("NeemChabutra").transform;
            g.SetParent(staticRoot, false);
            g.localPosition = p;
            var brick = mats.templeRed ? mats.templeRed : mats.brick;
            MeshKit.Block(g, "Chabutra", new Vector3(6.5f, .55f, 5), new Vector3(0, .275f, 0), brick, true, true);
            MeshKit.Block(g, "Top", new Vector3(6.6f, .06f, 5.1f), new Vector3(0, .58f, 0), mats.concrete, false, true);
            for (int i = 0; i < 2; i++)
                MeshKit.Block(g, "Step", new Vector3(1.6f, .18f, .35f), new Vector3(1.5f, .09f + i * .18f, -2.85f + i * .3f), brick, false, true);
            MeshKit.Part(g, "Shrine", MeshKit.Sphere(), mats.tarpOrange, new Vector3(-.9f, .75f, -.2f), new Vector3(.3f, .35f, .25f), false, true);
            // p plus the offset puts the tree on the platform top at 0.55. The tree goes under
            // staticRoot, which is the placed frame during Placed.
            Tree(p + new Vector3(0, .55f, .4f), 13);
            Use(g, "Chabutra", new Vector3(-1.5f, .15f, -2.2f), 180, "Sit on the chabutra", 0, 4, 0f, null, 1.5f, null);
            Use(g, "Chabutra", new Vector3(1, .15f, -2.2f), 180, "Sit on the chabutra", 0, 4, 0f, null, 1.5f, null);
            // An 8 × 7 reserve around p, ignored while Placed is running.
            Reserve(p.x - 4, p.z - 3.5f, p.x + 4, p.z + 3.5f);
        }

        /// <summary>
        /// A 12 m tree with a charpai, clay pot, bag and sit point near it, all under staticRoot.
        /// </summary>
        void KhaatTree(Vector3 p)
        {
            Tree(p, 12);
            Charpai(staticRoot, p + new Vector3(-3.2f, 0, -1.6f), 75);
            // props?.clayPot passes null when props is null; the result is checked before it is
            // scaled.
            var pot = PropSet.Place(props?.clayPot, staticRoot, p + new Vector3(.9f, 0, -.6f), 0, .5f, false);
            if (pot)
            {
                var sc = pot.transform.localScale;
                // Widens the pot by 10% on x and z from the scale Place gave it.
                pot.transform.localScale = new Vector3(sc.x * 1.1f, sc.y, sc.z * 1.1f);
            }
            MeshKit.Part(staticRoot, "Bag", MeshKit.Sphere(), mats.whitewash ? mats.whitewash : mats.white, p + new Vector3(.2f, .25f, -1.2f), new Vector3(.5f, .45f, .4f), false, true);
            Use(staticRoot, "UnderTree", p + new Vector3(.5f, 0, -1.6f), 200, "Sit under the tree", 0, 5, 0f, null, 1.4f, null);
            // A 10 × 8 reserve off-centre toward −x, where the charpai stands; like
            // NeemChabutra's, it is ignored inside Placed.
            Reserve(p.x - 6, p.z - 4, p.x + 4, p.z + 4);
        }

        /// <summary>
        /// Six stacks about 2.2 m apart along +x from p, each of eight flat discs 0.07 apart;
        /// callers pass p shifted −6.5 along x.
        /// </summary>
        void DungCakes(Vector3 p)
        {
            var dung = mats.dungCake ? mats.dungCake : mats.bark;
            for (int i = 0; i < 6; i++)          // six stacks of uple
            {
                var c = p + new Vector3(i * 2.2f + R(-.3f, .3f), 0, R(-1, 1));
                for (int j = 0; j < 8; j++)
                    MeshKit.Cyl(staticRoot, "Uple", .2f, .07f, c + new Vector3(R(-.25f, .25f), j * .07f, R(-.25f, .25f)), dung, false).transform.localScale = new Vector3(.45f, .035f, .42f);
            }
        }

        /// <summary>
        /// Poles every 40 m from x −240 to 240 (13 in all) on the +z verge at z 7.8, with three
        /// wires per span, then a branch line of poles up the village road.
        /// </summary>
        void HighwayPoles()
        {
            var tops = new List<Vector3>();
            for (float x = -240; x <= 240; x += 40)
            {
                MeshKit.Cyl(staticRoot, "Pole", .12f, 8, new Vector3(x, 0, 7.8f), mats.concrete, true);
                MeshKit.Block(staticRoot, "CrossArm", new Vector3(1.4f, .08f, .08f), new Vector3(x, 7.6f, 7.8f), mats.metal, false, true);
                tops.Add(new Vector3(x, 7.6f, 7.8f));
            }
            for (int s = 0; s < tops.Count - 1; s++)
                for (int i = 0; i < 3; i++)
                    Wire(tops[s] + new Vector3(0, 0, -.5f + i * .5f), tops[s + 1] + new Vector3(0, 0, -.5f + i * .5f), R(.7f, 1.1f), .015f);
            // A branch line up the village road.
            var pts = roads[0].pts;
            // tops[6], the pole at x 0, feeds the first branch pole.
            var prev = tops[tops.Count / 2];
            for (int i = 1; i < pts.Length; i++)
            {
                // One pole 4.2 toward +x from each village-road point after the first, each wired
                // to the previous one at 7.1 height.
                var pole = V(pts[i]) + new Vector3(4.2f, 0, 0);
                MeshKit.Cyl(staticRoot, "Pole", .11f, 7.5f, pole, mats.concrete, true);
                Wire(prev, pole + Vector3.up * 7.1f, R(.6f, 1f), .014f);
                prev = pole + Vector3.up * 7.1f;
            }
        }

        /// <summary>
        /// Fields around the real layout: a row south of the highway, patches on both sides of the
        /// village road and further out, a northern row, and mud bunds across the southern fields.
        /// </summary>
        void LayoutFields()
        {
            var green = mats.cropGreen ? mats.cropGreen : mats.leaves[1];
            var gold = mats.cropGold ? mats.cropGold : mats.goods[2];
            var mud = mats.mud ? mats.mud : mats.ground;
            // Builds an axis-aligned patch from (x0, z0) to (x1, z1), coloured green, gold or mud
            // by chained Chance checks.
            void Field(float x0, float z0, float x1, float z1)
            {
                var m = Chance(.65f) ? green : Chance(.5f) ? gold : mud;
                MeshKit.Block(staticRoot, "Field", new Vector3(x1 - x0, .04f, z1 - z0), new Vector3((x0 + x1) / 2, .02f, (z0 + z1) / 2), m, false, false);
            }
            // South of the highway
            for (float x = -260; x < 260; x += R(45, 70))
            {
                // Each field reaches from z −150 to −8, short of the shoulder edge at −6.1; x
                // advances by a separate R(45, 70) step.
                float wd = R(40, 62);
                Field(x, -150, x + wd, -8);
            }
            // Either side of the village road
            for (float z = 20; z < 110; z += 30)
            {
                // Rows at z 20, 50 and 80, each 27 deep. The −x band ends at x −42 and the +x band
                // starts at 30, leaving the strip between for the village road.
                Field(-140, z, -42, z + 27);
                Field(30, z, 160, z + 27);
            }
            // Five rows at z 110 to 290, 42 deep, out beyond x −110 and 105.
            for (float z = 110; z < 300; z += 45)
            {
                Field(-220, z, -110, z + 42);
                Field(105, z, 220, z + 42);
            }
            // Eight fields from x −220 in 60 m steps, spanning z 295 to 380.
            for (float x = -220; x < 220; x += 60)
                Field(x, 295, x + 56, 380);
            // Ten bunds from x −250 in 55 m steps, each 140 long and centred at z −80.
            for (float x = -250; x < 250; x += 55)
                MeshKit.Block(staticRoot, "Bund", new Vector3(.9f, .3f, 140), new Vector3(x, .1f, -80), mud, false, false);
        }

        /// <summary>
        /// Trees along the highway, palms south of it, scattered palms and trees in the village,
        /// trees beside the village road, and shrubs and grass; only the later groups test roads
        /// and footprints.
        /// </summary>
        void LayoutVegetation()
        {
            // Trees lining both sides of the highway, with a gap at the village turn-off
            for (float x = -250; x < 250; x += R(18, 30))
            {
                // Leaves |x| < 40 empty, the stretch around the start of the village road and the
                // bus stop.
                if (Mathf.Abs(x) < 40) continue;
                Tree(new Vector3(x, 0, R(10, 13)), R(8, 12));
                if (Chance(.7f)) Tree(new Vector3(x + R(-6, 6), 0, R(-13, -10)), R(8, 12));
            }
            // Date palms south of the highway
            for (int i = 0; i < 40; i++) DatePalm(new Vector3(R(-240, 240), 0, R(-140, -25)), R(8, 13));
            // 24 attempts at palms or trees in the village area; each is dropped if within 3 of a
            // road or 2 of a footprint.
            for (int i = 0; i < 24; i++)
            {
                var pp = new Vector2(R(-120, 120), R(20, 300));
                // Keep off the roads and the placed buildings.
                if (OnAnyRoad(pp, 3) || InFootprint(pp, 2)) continue;
                if (Chance(.5f)) DatePalm(V(pp), R(8, 12)); else Tree(V(pp), R(7, 11));
            }
            // Trees flanking the village road.
            {
                // Two spots per village-road segment, at t 0.2 and 0.65, shifted 7.5 m to ±x, so
                // at most 10 trees; each is skipped near a footprint or a road.
                var pts = roads[0].pts;
                for (int s = 0; s < pts.Length - 1; s++)
                    for (float t = .2f; t < 1f; t += .45f)
                    {
                        var p = Vector2.Lerp(pts[s], pts[s + 1], t) + new Vector2(Chance(.5f) ? 7.5f : -7.5f, 0);
                        if (!InFootprint(p, 2) && !OnAnyRoad(p, 2)) Tree(V(p), R(8, 11));
                    }
            }
            // Shrubs and grass fill the leftover open ground, away from every fixture.
            for (int i = 0; i < 220; i++)
            {
                // 220 attempts across x ±110 and z −30 to 300. The small margins let grass come
                // close to houses and roads.
                var p = new Vector2(R(-110, 110), R(-30, 300));
                if (OnAnyRoad(p, .6f) || InFootprint(p, .5f)) continue;
                // Shrubs when Chance(.25f) holds, grass otherwise; a missing set skips the
                // attempt.
                var set = Chance(.25f) ? props?.shrubs : props?.grassClumps;
                if (set == null || set.Length == 0) continue;
                var item = PropSet.Place(Pick(set), staticRoot, V(p), R(0, 360), Chance(.25f) ? R(.6f, 1.1f) : R(.25f, .45f), false);
                if (item) foreach (var nd in item.GetComponentsInChildren<Renderer>()) nd.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        /// <summary>Tests a square of half-size `margin` around the point against the reserved footprints.</summary>
        bool InFootprint(Vector2 p, float margin)
        {
            // A margin of 2 tests a 4 × 4 square. The result is true when that square overlaps any
            // footprint quad, with touching excluded as in Overlap.
            var quad = new[] { p + new Vector2(-margin, -margin), p + new Vector2(margin, -margin), p + new Vector2(margin, margin), p + new Vector2(-margin, margin) };
            foreach (var f in footprints)
                if (Overlap(quad, f)) return true;
            return false;
        }
    }
}
