using UnityEngine;

namespace Bihar
{
    /// A striplight: steady, or, when faulty, now and then it dips and stutters.
    /// The emission goes through a MaterialPropertyBlock so the material stays shared.
    public class TubeFlicker : MonoBehaviour
    {
        public Renderer tube;
        public Light lamp;
        public float baseIntensity = 2.5f;
        public bool faulty;          /// flickers now and then

        MaterialPropertyBlock block;
        float next, off;

        void Update()
        {
            if (block == null) block = new MaterialPropertyBlock();
            float level = 1f;

            if (faulty)
            {
                // next starts at zero, so a faulty tube stutters on its first frame.
                if (Time.time > next)
                {
                    off = Time.time + Random.Range(.04f, .35f);
                    // A burst lasts at most 0.35 s and the gap is at least 0.6 s, so bursts never
                    // overlap.
                    next = Time.time + Random.Range(.6f, 4f);
                }
                // A new level is picked every frame during a burst, so the stutter rate follows
                // the frame rate.
                if (Time.time < off) level = Random.value < .5f ? .05f : .6f;
            }

            block.SetColor("_EmissionColor", new Color(1f, .97f, .9f) * 3.5f * level);
            if (tube) tube.SetPropertyBlock(block);
            // Tube and light share one level so they dip together.
            if (lamp) lamp.intensity = baseIntensity * level;
        }
    }
}
