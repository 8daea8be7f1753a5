/*
 * Drives a hand pump as a coroutine: Use marks the Interactable occupied and starts Sequence,
 * which walks the player to the pump, pumps the handle with both hands, walks round to the
 * drinking spot and bends to drink from cupped hands. Timing comes from two chained player.Perform
 * calls, the second started from the first one's callback, which also sets flags the coroutine
 * waits on. The handle angle is kept in a field and pushed to the pivot by Apply, and SetWater
 * switches the water object and its loop sound together. Every exit path clears occupied again.
 */
using System.Collections;
using UnityEngine;

namespace Bihar
{
    /// A hand pump: walk up, work the handle with both hands, then go round and drink.
    public class HandPumpStation : MonoBehaviour
    {
        public Transform handlePivot;
        public Transform grip, gripLeft;    /// where the hands hold the handle
        /// where to stand to pump and where to stand to drink
        public Transform pumpAnchor, drinkAnchor;
        public GameObject water;             /// the flowing water
        public Transform fillAnchor, glassSpot;
        public GameObject glass;
        public AudioSource waterSound;       /// flowing-water loop
        public float upAngle = 14f, downAngle = -20f;
        public int strokes = 4;
        public float bend = 85f;             /// how far to bend down to drink
        public float cupX = 0.44f, cupY = 0.93f, cupRoll = 70f;

        /// <summary>
        /// Current handle angle in degrees; it persists between uses, so each pump starts from
        /// wherever the handle was left.
        /// </summary>
        float angle;

        void Start()
        {
            angle = upAngle;
            Apply();
        }

        public void Use(PlayerController player, Interactable it)
        {
            it.occupied = true;
            StartCoroutine(Sequence(player, it));
        }

        IEnumerator Sequence(PlayerController player, Interactable it)
        {
            bool done = false;
            bool walkingRound = false;
            // Each stroke takes 0.75 s, so the default 4 strokes give 3 s of pumping.
            float total = strokes * 0.75f;

            // first to the pump, then on to the drinking spot
            player.Perform(0, pumpAnchor, total + 0.2f, () =>
            {
                // round the pump on the way there, not a beeline through it
                walkingRound = true;
                player.cameraSide = -1f;
                var me = transform;
                // Two waypoints given in the pump's local space and converted to world space, so
                // the detour follows the pump however it is placed.
                player.nextVia = new[] { me.TransformPoint(new Vector3(0.15f, 0f, -0.9f)),
                                         me.TransformPoint(new Vector3(0.95f, 0f, -0.45f)) };
                player.Perform(3, drinkAnchor, 6f, () => done = true);
            });
            while (!player.Arrived)
            {
                // If the player stops being busy before reaching the pump, the walk was cancelled,
                // so the pump is freed and nothing more runs.
                if (!player.Busy) { it.occupied = false; yield break; }
                yield return null;
            }

            // both hands on the handle while pumping
            player.handTarget = grip;
            player.leftHandTarget = gripLeft;
            float t = 0f;
            while (t < total)
            {
                t += Time.deltaTime;
                // Hand weight ramps in over the first 0.25 s and out over the last 0.25 s; with
                // total 3, t = 0.1 gives 0.4 and t = 2.9 gives about 0.4.
                player.handWeight = Mathf.Clamp01(t / 0.25f) * Mathf.Clamp01((total - t) / 0.25f + 0.0001f);
                // Cosine phase with one full cycle per 0.75 s: s is 1 (handle up) at t = 0 and 0
                // (handle down) at t = 0.375.
                float s = (Mathf.Cos(t / 0.75f * Mathf.PI * 2f) + 1f) * 0.5f;
                angle = Mathf.Lerp(downAngle, upAngle, s);
                Apply();
                // Water starts once the first stroke has passed; repeat calls do nothing because
                // SetWater checks the current state.
                if (t > 0.9f) SetWater(true);
                yield return null;
            }
            player.handTarget = null;
            player.leftHandTarget = null;
            player.handWeight = 0f;

            while (!walkingRound) yield return null;
            // Waits until the player reaches the drinking spot or the second action reports done,
            // easing the handle back up meanwhile.
            while (!player.Arrived && !done)
            {
                angle = Mathf.Lerp(angle, upAngle, Time.deltaTime * 2f);    // handle settles up on the walk
                Apply();
                yield return null;
            }

            // the water keeps running while drinking
            if (water && !water.activeSelf) SetWater(true);

            // cupped hands under the spout
            var cupR = new GameObject("CupRight").transform;
            cupR.SetParent(transform, false);
            var cupL = new GameObject("CupLeft").transform;
            cupL.SetParent(transform, false);
            player.cupRight = cupR;
            player.cupLeft = cupL;
            player.cupRoll = cupRoll;

            player.cameraSide = -2.5f;
            float fill = 0f;
            while (!done)
            {
                fill += Time.deltaTime;
                angle = Mathf.Lerp(angle, upAngle, Time.deltaTime * 2f);
                Apply();

                // Bend rises smoothly over the first 0.9 s and falls between 4.8 s and 5.6 s; at
                // fill 5.2 the falling factor is 0.5.
                float lift = Mathf.SmoothStep(0f, 1f, fill / 0.9f) * Mathf.SmoothStep(0f, 1f, (5.6f - fill) / 0.8f);
                player.bendExtra = bend * lift;
                player.cupWeight = lift;
                // Only the positive half of the sine is used, so the cup bobs up by at most 0.06
                // about every 2.9 s.
                float pour = Mathf.Max(0f, Mathf.Sin(fill * 2.2f)) * 0.06f;
                cupR.localPosition = new Vector3(cupX, cupY + pour, 0.055f);
                cupL.localPosition = new Vector3(cupX, cupY + pour, -0.055f);

                // Water shuts off after 4.6 s of drinking, before the player straightens up.
                if (fill > 4.6f && water && water.activeSelf) SetWater(false);
                yield return null;
            }

            player.bendExtra = 0f;
            player.cupWeight = 0f;
            player.cupRight = player.cupLeft = null;
            Destroy(cupR.gameObject);
            Destroy(cupL.gameObject);
            player.leftHandTarget = null;
            player.handWeight = 0f;
            player.cameraSide = 1f;

            // Turns the water off even when done came before the 4.6 s cutoff.
            SetWater(false);
            it.occupied = false;
            Hud.Get().Toast("Thanda paani. Aah!", 2.8f);
        }

        void SetWater(bool on)
        {
            // Only toggles on a real change, and the sound is started only when it is not already
            // playing, so repeated calls don't restart the loop.
            if (water && water.activeSelf != on) water.SetActive(on);
            if (waterSound)
            {
                if (on && !waterSound.isPlaying) waterSound.Play();
                if (!on) waterSound.Stop();
            }
        }

        void Apply()
        {
            if (handlePivot) handlePivot.localRotation = Quaternion.Euler(0, 0, angle);
        }
    }
}
