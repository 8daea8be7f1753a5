// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;

namespace UnityEngine
{
    /// Keeps its samples (interleaved channels); there is no sound device.
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// Seconds: samples / frequency.
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - start);
            if (n < 0) return false;
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - start);
            if (n < 0) return false;
            Array.Copy(this.data, start, data, 0, n);
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    /// Keeps its settings; plays by the clock: a clip that does not loop stops at its end.
    public sealed class AudioSource : Behaviour
    {
        bool playing;
        float startedAt, offset;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float volume { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;

        float Elapsed => offset + Time.time - startedAt;

        public bool isPlaying => playing && isActiveAndEnabled && clip != null && (loop || Elapsed < clip.length);

        /// The play position in seconds.
        public float time
        {
            get
            {
                if (!isPlaying) return playing ? 0f : offset;
                return loop && clip.length > 0 ? Elapsed % clip.length : Elapsed;
            }
            set { offset = value; startedAt = Time.time; }
        }

        public void Play() { offset = playing ? 0f : offset; startedAt = Time.time; playing = true; }
        public void Stop() { playing = false; offset = 0f; }

        /// A "One shot audio" object at the position, playing the clip, gone after the clip's length.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip ? clip.length : 0f);
        }
    }
}
