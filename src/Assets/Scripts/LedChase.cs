using UnityEngine;

namespace Bihar
{
    /// A string of coloured bulbs: the colours step along the string, two in three lit.
    /// Give it the renderers and it sends the colour through.
    public class LedChase : MonoBehaviour
    {
        public Color[] colors = { new Color(1f, .1f, .1f), new Color(.1f, 1f, .2f), new Color(.2f, .4f, 1f), new Color(1f, .8f, .1f) };
        public Renderer[] segments;
        public float stepsPerSecond = 6f;
        public float intensity = 6f;     /// HDR, so the bloom comes off the bulb

        MaterialPropertyBlock block;

        void Update()
        {
            if (block == null) block = new MaterialPropertyBlock();
            // Every bulb uses the same step, so the pattern shifts one bulb per step.
            int step = Mathf.FloorToInt(Time.time * stepsPerSecond);
            for (int i = 0; i < segments.Length; i++)
            {
                // colors must not be empty, or the modulo divides by zero.
                Color c = colors[(i + step) % colors.Length];
                // Every third position is dark, and the dark gap moves along with the colours.
                bool lit = (i + step) % 3 != 0;
                block.SetColor("_BaseColor", c);
                // Unlit bulbs keep a faint 5% glow of their colour.
                block.SetColor("_EmissionColor", lit ? c * intensity : c * .05f);
                segments[i].SetPropertyBlock(block);
            }
        }
    }
}
