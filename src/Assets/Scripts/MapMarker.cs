using System.Collections.Generic;
using UnityEngine;

namespace Bihar
{
    /// <summary>
    /// A labelled spot for the map. Enabled markers register themselves in
    /// All, so adding one anywhere in the scene makes it available to draw.
    /// </summary>
    public class MapMarker : MonoBehaviour
    {
        public static readonly List<MapMarker> All = new List<MapMarker>();
        public Color color = Color.white;
        public string label;
        void OnEnable() => All.Add(this);
        void OnDisable() => All.Remove(this);
    }
}
