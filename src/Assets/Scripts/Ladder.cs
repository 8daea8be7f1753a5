/*
 * Sends the player to the ladder's foot and, once there, fades to black, moves the player to the
 * target's position and heading, then fades back.
 */
using System.Collections;
using UnityEngine;

namespace Bihar
{
    [RequireComponent(typeof(Interactable))]
    /// A ladder: walk to its foot, fade out, stand up where it leads, fade in.
    public class Ladder : MonoBehaviour
    {
        public Transform to;

        public void Use(PlayerController player, Interactable it)
        {
            it.occupied = true;
            StartCoroutine(Climb(player, it));
        }

        IEnumerator Climb(PlayerController player, Interactable it)
        {
            player.Perform(0, it.anchor ? it.anchor : transform, 5f, null);
            while (player.Busy && !player.Arrived) yield return null;
            // A cancelled walk frees the ladder with no warp.
            if (!player.Busy) { it.occupied = false; yield break; }

            var hud = Hud.Get();
            yield return hud.Fade(1f, 0.35f);
            player.Warp(to.position, to.eulerAngles.y);
            yield return new WaitForSeconds(0.25f);
            yield return hud.Fade(0f, 0.35f);
            it.occupied = false;
        }
    }
}
