using System;
using UnityEngine;

namespace Bihar
{
    [RequireComponent(typeof(AudioSource))]
    /// A spatial ambience loop: a fan, a market murmur, running water. One per source,
    /// so each sits at its own spot. A clip left empty is synthesised.
    public class SoundZone : MonoBehaviour
    {
        public enum Kind { FanHum, BazaarMurmur, PressureCooker, TempleBell, Radio, Fire, Water }
        public Kind kind;
        public AudioClip clip;
        public float radius = 14f;
        public float volume = .6f;
        public bool playOnStart = true;

        void Start()
        {
            var a = GetComponent<AudioSource>();
            a.clip = clip != null ? clip : Synth.Make(kind);
            a.loop = true;
            a.spatialBlend = 1f;
            a.rolloffMode = AudioRolloffMode.Linear;
            a.minDistance = 1.5f;
            a.maxDistance = radius;
            a.volume = volume;
            a.dopplerLevel = 0f;
            a.time = UnityEngine.Random.Range(0f, a.clip.length * .9f);   /// don't start in unison
            if (playOnStart) a.Play();
        }
    }
}
