using UnityEngine;

namespace Bihar
{
    /// <summary>
    /// Builds the demo's ambient loops in code. Each sound is a single looped
    /// clip: noise shaped by a couple of filters, tones and simple envelopes,
    /// with the tail crossfaded into the head so the loop point doesn't click.
    /// </summary>
    static class Synth
    {
        const int Rate = 44100;
        /// <summary>
        /// These statics are never reset, so each clip starts from the filter and phase values the
        /// previous Build left behind.
        /// </summary>
        static float lp1, lp2, lp3;    // one-pole filter state, kept between samples
        static float phase;            // a wavering tone's phase in cycles, advanced by its pitch each sample

        public static AudioClip Make(SoundZone.Kind kind)
        {
            AudioClip clip;
            switch (kind)
            {
                case SoundZone.Kind.FanHum:         clip = Build("fan", 4f, FanHum); break;
                case SoundZone.Kind.BazaarMurmur:   clip = Build("bazaar", 8f, Murmur); break;
                case SoundZone.Kind.PressureCooker: clip = Build("cooker", 9f, Cooker); break;
                case SoundZone.Kind.TempleBell:     clip = Build("bell", 7f, Bell); break;
                case SoundZone.Kind.Fire:           clip = Build("fire", 5f, Fire); break;
                case SoundZone.Kind.Water:          clip = Build("water", 3f, Water); break;
                default:                            clip = Build("radio", 6f, Radio); break;
            }
            return clip;
        }

        static AudioClip Build(string name, float seconds, System.Func<float, System.Random, float> f)
        {
            int n = (int)(seconds * Rate);
            var s = new float[n];
            // Seeding from the name gives each sound its own noise sequence.
            var r = new System.Random(name.GetHashCode());
            for (int i = 0; i < n; i++) s[i] = Mathf.Clamp(f(i / (float)Rate, r), -1f, 1f);

            // crossfade the last 0.25s into the first and drop the tail so an AudioSource loop doesn't click
            int fade = (int)(Rate * 0.25f);
            for (int i = 0; i < fade; i++)
            {
                float w = i / (float)fade;
                // At i = 0 the head is entirely the sample that followed the kept data, so
                // wrapping continues the waveform. By i = fade it is all head.
                s[i] = s[i] * w + s[n - fade + i] * (1 - w);
            }

            // The clip is n − fade samples long: 176400 − 11025 = 165375 samples, or 3.75 s, for
            // the 4 s fan. It is mono and loaded whole.
            var clip = AudioClip.Create(name, n - fade, 1, Rate, false);
            var data = new float[n - fade];
            System.Array.Copy(s, data, n - fade);
            clip.SetData(data, 0);
            return clip;
        }

        static float Noise(System.Random r) => (float)(r.NextDouble() * 2 - 1);

        // Pedestal fan: mains hum (50 Hz + harmonic) over filtered
        // wind, with the wind fluttering at the rotor rate.
        static float FanHum(float t, System.Random r)
        {
            // This is a one-pole low-pass. The coefficient 0.02 puts the cutoff near 0.02 × 44100
            // / 2π ≈ 140 Hz.
            lp1 += (Noise(r) - lp1) * 0.02f;
            float speed = 0.5f + 0.5f * Mathf.Sin(t * Mathf.PI * 2 * 9f);   // rotor flutter
            return Mathf.Sin(t * Mathf.PI * 2 * 50) * 0.08f
                 + Mathf.Sin(t * Mathf.PI * 2 * 100) * 0.04f
                 + lp1 * 0.9f * (0.6f + 0.4f * speed);
        }

        // Bazaar: voices (low-passed noise swelling and dipping at
        // two different rates), a wavering tone, and the odd click.
        static float Murmur(float t, System.Random r)
        {
            lp1 += (Noise(r) - lp1) * 0.08f;
            lp2 += (lp1 - lp2) * 0.15f;
            float voices = Mathf.PerlinNoise(t * 4.5f, 0.3f) * Mathf.PerlinNoise(t * 1.1f, 7.1f);
            // Wrapping the phase to [0, 1) keeps float precision over the clip. The pitch wanders
            // between 140 and 180 Hz.
            phase = (phase + (140 + 40 * Mathf.PerlinNoise(t * 3, 2)) / Rate) % 1f;
            float giggle = Mathf.Sin(phase * Mathf.PI * 2) * 0.15f;
            // This square-wave burst fills the first 0.35 s of every 5.3 s, so it occurs twice in
            // the 8 s clip.
            float step = (t % 5.3f) < 0.35f ? Mathf.Sign(Mathf.Sin(t * Mathf.PI * 2 * 420)) * 0.08f : 0f;   // faint click burst
            return (lp2 * 2.2f + giggle) * (0.3f + voices) + step;
        }

        // Pressure cooker: one whistle-and-hiss burst per cycle,
        // with the whistle pitch wobbling inside a fixed band.
        static float Cooker(float t, System.Random r)
        {
            // The period equals the 9 s clip, so there is one burst per loop, in its first 1.8 s.
            float cyc = t % 9f;
            if (cyc > 1.8f) return Noise(r) * 0.01f;   // off-cycle: nearly silent
            float env = Mathf.Sin(Mathf.PI * cyc / 1.8f);
            // The whistle wobbles between 1600 and 2200 Hz.
            float pitch = 1900 + 300 * Mathf.Sin(cyc * 3f);
            phase = (phase + pitch / Rate) % 1f;
            lp3 += (Noise(r) - lp3) * 0.4f;
            return (Mathf.Sin(phase * Mathf.PI * 2) * 0.35f + lp3 * 0.5f) * env;
        }

        // Temple bell: one decaying three-partial ping every few seconds.
        static float Bell(float t, System.Random r)
        {
            // A 3.5 s period gives two pings in the 7 s clip. Each falls to about exp(−5.6) ≈ 0.4%
            // before the next one.
            float env = Mathf.Exp(-(t % 3.5f) * 1.6f);
            return (Mathf.Sin(t * Mathf.PI * 2 * 620) + 0.6f * Mathf.Sin(t * Mathf.PI * 2 * 1250) + 0.35f * Mathf.Sin(t * Mathf.PI * 2 * 1870))
                 * env * 0.25f;
        }

        // Fire: low rumble plus random pops.
        static float Fire(float t, System.Random r)
        {
            lp2 += (Noise(r) - lp2) * 0.05f;
            // A per-sample chance of 0.0009 averages about 40 pops a second. Each pop decays by
            // 0.93 per sample.
            float pop = r.NextDouble() < 0.0009 ? 1f : 0f;
            lp3 = lp3 * 0.93f + pop * Noise(r) * 2f;
            return lp2 * 0.6f + lp3 * 0.5f;
        }

        // Water: high-passed noise with a slow swell.
        static float Water(float t, System.Random r)
        {
            float n = Noise(r);
            lp1 += (n - lp1) * 0.35f;
            // Subtracting the low-passed copy leaves the high frequencies.
            float band = n - lp1;
            return band * 0.5f * (0.6f + 0.4f * Mathf.PerlinNoise(t * 9f, 3.3f));
        }

        // Transistor radio: decaying chirps twice a second over a wavering
        // little tune and a bit of hiss.
        static float Radio(float t, System.Random r)
        {
            float chirp = t % 0.5f;
            float chirpEnv = Mathf.Sin(t * Mathf.PI * 2 * 90) * Mathf.Exp(-chirp * 18f);
            float[] tone = { 293.7f, 329.6f, 349.2f, 392f, 440f, 392f, 349.2f, 329.6f };   // D minor-ish signature
            // The note changes every 0.5 s and cycles the eight entries in 4 s, with about ±1%
            // vibrato.
            float f = tone[(int)(t * 2f) % tone.Length] * (1 + 0.01f * Mathf.Sin(t * 30));
            phase = (phase + f / Rate) % 1f;
            float tune = Mathf.Sin(phase * Mathf.PI * 2) + 0.4f * Mathf.Sin(phase * Mathf.PI * 4);
            lp1 += (Noise(r) - lp1) * 0.5f;
            return chirpEnv * 0.5f + tune * 0.12f + lp1 * 0.03f;   // chirps over the tune over hiss
        }
    }
}
