using UnityEngine;

namespace Bihar
{
    /// <summary>The material set the street and the village are painted with. Optional
    /// entries may stay empty: the builders fall back to a plainer one.</summary>
    [CreateAssetMenu(menuName = "Bihar/Material Set")]
    public class BiharMaterials : ScriptableObject
    {
        // ground and roads
        public Material ground, road, villageGround, mud, gravel, highway, laneCement;
        // walls and building stuff
        public Material plasterRaw, concrete, darkConcrete, brick, mortarBrick, mudWall, whitewash, limewash,
            pinkWash, blueWash, panchayatWall, mustardWall, templeRed, tankConcrete, thatch, clayTiles;
        // trims and fittings
        public Material wood, metal, steel, pumpMetal, rebar, shutter, tinSheet, glass, interior, tank, white,
            maroonTrim, orangeTrim, doorFrame, purple, charpaiWeave;
        // cloth, lights and effects
        public Material tarpBlue, tarpOrange, led, tubeLight, coals, wire, water, waterParticle;
        // plants and fields
        public Material bark, palmFrond, cropGreen, cropGold, dungCake;

        public Material[] plaster;        /// 4 wall tints
        public Material[] goods;          /// 8 bright colours for goods, cloth and paint
        public Material[] leaves;         /// 2 leaf tints
        public Material[] signs;          /// shop boards, found by name (durga, mishra, litti)
        public Material[] villageSigns;   /// the village's boards, found by name
        public Material[] packets;        /// strips of packets at the gumti
    }
}
