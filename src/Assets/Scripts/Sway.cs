using UnityEngine;

namespace Bihar
{
    /// A gentle rock about the local axes. A random phase per object keeps them
    /// from moving in step.
    public class Sway : MonoBehaviour
    {
        public float amplitude = 9f;     /// degrees
        public float speed = 1.3f;

        Quaternion rest;
        float seed;

        void Start()
        {
            rest = transform.localRotation;
            seed = Random.value * 100f;
        }

        void Update()
        {
            float t = Time.time * speed + seed;
            float gust = Mathf.PerlinNoise(seed, Time.time * 0.25f);    /// slow gusts
            float pitch = (Mathf.Sin(t) * 0.6f + Mathf.Sin(t * 2.3f) * 0.4f) * amplitude * (0.4f + gust);
            transform.localRotation = rest * Quaternion.Euler(pitch, 0f, pitch * 0.3f);
        }
    }
}
