/*
 * Turns each loaded scene into a playable level in code. Begin hooks the scene-load event before
 * loading the first map, so every load, including that first one, goes through Build. Build then
 * works in a fixed order: it fills the street builder with placeholder materials and props while
 * the world is inactive, switches it on so the level builds, and only then places the player,
 * since the FakauliBazaar arrival point is looked up by name among active objects. The camera, map
 * system and environment come after the player, because the camera and map are handed the player's
 * transform.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bihar
{
    /// The start. In Unity the scene files held the world builder, the player, the camera
    /// and the map; here each level is put together in code when it loads.
    public static class Boot
    {
        [RuntimeInitializeOnLoadMethod]
        static void Begin()
        {
            // The handler is added before LoadScene, so the first scene's load also builds its
            // level.
            SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
            SceneManager.LoadScene(AutoCapture.StartMap() ?? "Phulera");
        }

        static void Build(string level)
        {
            // Any other scene name logs an error and builds nothing: no world, player or camera.
            if (level != "Phulera" && level != "Gallery" && level != "FakauliBazaar")
            {
                Debug.LogError($"Scene '{level}' couldn't be loaded");
                return;
            }
            // made inactive so the material set is in place before Awake builds the street
            var world = new GameObject(level);
            world.SetActive(false);
            var street = level == "FakauliBazaar" ? world.AddComponent<BiharStreet>() : world.AddComponent<PhuleraVillage>();
            // Both fields are set while the world is still inactive, so they are in place before
            // the builder runs.
            street.mats = Materials();
            street.props = Props();
            if (street is PhuleraVillage village) village.gallery = level == "Gallery";
            world.SetActive(true);

            // The player comes after the world is switched on: FakauliBazaar's spawn point only
            // exists, and can only be found, once the street has built.
            var player = Player();
            if (level == "Phulera") player.Warp(PhuleraVillage.Spawn, PhuleraVillage.SpawnYaw);
            else if (level == "Gallery") player.Warp(PhuleraVillage.GallerySpawn, 90f);   // facing down the row
            else
            {
                // GameObject.Find only sees active objects, so this relies on the street having
                // made an active object with exactly this name.
                var arrival = GameObject.Find("Arrival_fromPhulera").transform;
                player.Warp(arrival.position, arrival.eulerAngles.y);
            }

            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            // The camera follows the player, and the player is given the camera's transform, so
            // each holds a reference to the other.
            cam.AddComponent<FollowCamera>().target = player.transform;
            player.cameraRig = cam.transform;

            var map = new GameObject("Map").AddComponent<MapSystem>();
            map.player = player.transform;
            map.cameraRig = cam.transform;
            new GameObject("Environment").AddComponent<EnvironmentBoot>();
        }

        /// He is on Ignore Raycast, so his own capsule never blocks the queries; a plain body
        /// of primitives swings its arm and leg pivots while he walks.
        static PlayerController Player()
        {
            var go = new GameObject("Player") { tag = "Player", layer = 2 };
            var cc = go.AddComponent<CharacterController>();
            // A capsule 1.8 tall centred at 0.9 spans 0 to 1.8, so the player's feet are at its
            // transform's position.
            cc.radius = 0.3f; cc.height = 1.8f; cc.center = new Vector3(0, 0.9f, 0); cc.stepOffset = 0.3f;
            var player = go.AddComponent<PlayerController>();
            go.AddComponent<PlayerInteractor>();

            // The torso is a cube 0.6 tall centred at 1.2, so it spans 0.9 to 1.5; the head sphere
            // sits above it at 1.65.
            Part(go.transform, PrimitiveType.Cube, new Vector3(0, 1.2f, 0), new Vector3(0.4f, 0.6f, 0.22f));
            Part(go.transform, PrimitiveType.Sphere, new Vector3(0, 1.65f, 0), Vector3.one * 0.24f);
            Transform Limb(float x, float y, float length)
            {
                var pivot = new GameObject("Pivot") { layer = 2 }.transform;
                pivot.SetParent(go.transform, false);
                pivot.localPosition = new Vector3(x, y, 0);
                // The cube is centred at -length/2, so its top sits on the pivot and turning the
                // pivot swings it from that end. An arm of 0.6 from 1.45 hangs down to 0.85, and a
                // leg of 0.9 from 0.9 reaches the ground at 0.
                Part(pivot, PrimitiveType.Cube, new Vector3(0, -length / 2, 0), new Vector3(0.12f, length, 0.12f));
                return pivot;
            }
            // each side's arm swings with the other side's leg
            player.leftLimbs = new[] { Limb(-0.27f, 1.45f, 0.6f), Limb(0.1f, 0.9f, 0.9f) };
            player.rightLimbs = new[] { Limb(0.27f, 1.45f, 0.6f), Limb(-0.1f, 0.9f, 0.9f) };
            return player;
        }

        static GameObject Part(Transform parent, PrimitiveType shape, Vector3 pos, Vector3 scale)
        {
            var go = GameObject.CreatePrimitive(shape);
            // The collider is removed so body parts never push against the CharacterController or
            // the world. Copying the parent's layer keeps every part on layer 2 as well.
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.layer = parent.gameObject.layer;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            return go;
        }

        /// Placeholder art: a plain colour for every material, named as the builders look them up.
        static BiharMaterials Materials()
        {
            var mats = ScriptableObject.CreateInstance<BiharMaterials>();
            // Reflection fills every single-Material field, each named after its field, so adding
            // a field to BiharMaterials needs no change here; only the array fields are filled by
            // hand below.
            foreach (var f in typeof(BiharMaterials).GetFields())
                if (f.FieldType == typeof(Material)) f.SetValue(mats, Plain(f.Name));
            mats.plaster = Set("plaster", 4);
            mats.goods = Set("goods", 8);
            mats.leaves = Set("leaf", 2);
            mats.packets = Set("packets", 3);
            // The first three names are the ones the builders look up; the rest fill out the
            // array.
            mats.signs = System.Array.ConvertAll(new[] { "durga", "mishra", "litti", "sign 3", "sign 4", "sign 5" }, Plain);
            mats.villageSigns = System.Array.ConvertAll(new[] { "highway_fakauli", "highway_phulera", "village_welcome", "panchayat_main",
                "panchayat_notice", "panchayat_registrar", "panchayat_slogan", "panchayat_swachhta", "panchayat_jansunwai", "panchayat_info" }, Plain);
            return mats;
        }

        static Material[] Set(string name, int count)
        {
            var set = new Material[count];
            for (int i = 0; i < count; i++) set[i] = Plain($"{name} {i}");
            return set;
        }

        static Material Plain(string name)
        {
            // Each colour channel takes four bits of the hash, 0 to 15, divided by 30, so every
            // channel lies between 0.35 and 0.85. For example, h & 15 = 6 gives a red of 0.35 +
            // 0.2 = 0.55. string.GetHashCode is randomised per process in .NET, so the colours can
            // differ from run to run.
            int h = name.GetHashCode() & 0xffff;
            return new Material(Shader.Find("Universal Render Pipeline/Lit"))
            {
                name = name,
                color = new Color(0.35f + (h & 15) / 30f, 0.35f + (h >> 4 & 15) / 30f, 0.35f + (h >> 8 & 15) / 30f)
            };
        }

        /// Placeholder props: blank primitives, kept under an inactive root as prefabs are kept out of a scene.
        static PropSet Props()
        {
            var props = ScriptableObject.CreateInstance<PropSet>();
            var shelf = new GameObject("Prefabs");
            // With the shelf inactive, the blanks never show and GameObject.Find or
            // FindObjectsByType never returns them; copies made from them can still be active.
            shelf.SetActive(false);
            GameObject Blank(string name, PrimitiveType shape, float height = 1f)
            {
                var root = new GameObject(name);
                root.transform.SetParent(shelf.transform, false);
                // The body is centred at half its height, so it stands on the root's origin, and
                // it is 0.55 of the height wide. For a cylinder the y scale is halved, because
                // Unity's cylinder primitive is two units tall. For example, chaiwalaModel at 1.65
                // gets a y scale of 0.825 and a width of about 0.91.
                var body = Part(root.transform, shape, new Vector3(0, height / 2, 0), new Vector3(height * 0.55f, shape == PrimitiveType.Cylinder ? height / 2 : height, height * 0.55f));
                // The body is renamed because CreatePrimitive names it after its shape.
                body.name = name;
                return root;
            }
            props.monoblocChair = Blank("monoblocChair", PrimitiveType.Cube);
            props.bench = Blank("bench", PrimitiveType.Cube);
            props.stool = Blank("stool", PrimitiveType.Cube);
            props.plasticCrate = Blank("plasticCrate", PrimitiveType.Cube);
            props.woodenCrate = Blank("woodenCrate", PrimitiveType.Cube);
            props.basket = Blank("basket", PrimitiveType.Cylinder);
            props.lpgTank = Blank("lpgTank", PrimitiveType.Cylinder);
            props.enamelPot = Blank("enamelPot", PrimitiveType.Cylinder);
            props.brassPot = Blank("brassPot", PrimitiveType.Cylinder);
            props.clayPot = Blank("clayPot", PrimitiveType.Cylinder);
            props.jerrycan = Blank("jerrycan", PrimitiveType.Cube);
            props.chaiwalaModel = Blank("chaiwalaModel", PrimitiveType.Cylinder, 1.65f);
            return props;
        }
    }
}
