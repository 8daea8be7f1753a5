/*
 * Handles the player's side of interacting with props. PlayerInteractor caches every Interactable,
 * refreshing the cache every two seconds. Each frame it scores the ones in range, shows the best
 * one's prompt on the HUD, and on a key, gamepad or touch press sends it to a pump station, a
 * ladder, or a paid or free action run through PlayerController.Perform. Start reads command-line
 * debug options once per process through a static flag, then lets SceneLink place a player who
 * arrived through a doorway. IKRelay forwards animator IK callbacks, KeepUpright levels a model
 * each frame, and Sfx builds a coin chime on first use and caches it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bihar
{
    /// <summary>Lets Animator IK pull the hands toward props even if IK runs on a skinned child.</summary>
    public class IKRelay : MonoBehaviour
    {
        public PlayerController player;
        /// <summary>
        /// Unity calls OnAnimatorIK on the object that carries the Animator, so this relay sits
        /// there; if player is unassigned the callback does nothing.
        /// </summary>
        void OnAnimatorIK(int layer) { if (player) player.ApplyHandIK(); }
    }

    /// <summary>Keeps a character model standing up no matter where the gameplay body points — for third-party
    /// rigs whose root-bone facing can't be relied on.</summary>
    public class KeepUpright : MonoBehaviour
    {
        void LateUpdate()
        {
            // Flattening forward onto the ground plane keeps yaw and drops pitch and roll; a
            // facing that points almost straight up or down has no usable yaw, so world forward
            // stands in for it.
            var f = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            if (f.sqrMagnitude < 0.0001f) f = Vector3.forward;
            // Slerping halfway each frame eases the model toward level instead of snapping it, so
            // a 40° tilt becomes 20°, then 10°, and so on.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(f, Vector3.up), 0.5f);
        }
    }

    /// <summary>Finds nearby interactables, shows a prompt, and plays the chosen animation + path.</summary>
    [RequireComponent(typeof(PlayerController))]
    public class PlayerInteractor : MonoBehaviour
    {
        PlayerController player;
        Interactable focus;
        Interactable[] all;
        float rescanAt;
        float autoAt = 1.5f; // auto-interact waits for the scene to load (net: player may spawn off-pad)
        string autoInteract;
        /// <summary>
        /// Static, so it survives scene loads: once the start map has loaded, a later return to it
        /// does not reapply -spawn.
        /// </summary>
        static bool spawnUsed;

        void Start()
        {
            player = GetComponent<PlayerController>();
            Hud.Get();
            // Debug spawn: -spawn x,z,yaw,height  (e.g. -spawn 514,-482,121)
            var args = System.Environment.GetCommandLineArgs();
            // Stopping at Length - 1 guarantees args[i + 1] exists, so a flag given as the last
            // argument is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-autointeract") autoInteract = args[i + 1];
                if (args[i] == "-autointeractat" && float.TryParse(args[i + 1], out var at)) autoAt = at;
                // The start map defaults to "Phulera" when AutoCapture.StartMap() returns null,
                // and -spawn only applies in that scene.
                if (args[i] == "-spawn" && !spawnUsed && (AutoCapture.StartMap() ?? "Phulera") == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)
                {
                    // Values are read as x, z, yaw and an optional height, so "514,-482,121"
                    // places the player at (514, 0.1, -482) with yaw 121; a non-numeric part makes
                    // float.Parse throw.
                    var p = System.Array.ConvertAll(args[i + 1].Split(','), float.Parse);
                    var cc = GetComponent<CharacterController>();
                    // Disabling the CharacterController around the move stops it from pulling the
                    // transform back to its old position.
                    cc.enabled = false;
                    transform.SetPositionAndRotation(new Vector3(p[0], p.Length > 3 ? p[3] : 0.1f, p[1]), Quaternion.Euler(0, p.Length > 2 ? p[2] : 0, 0));
                    cc.enabled = true;
                    var fc = Object.FindFirstObjectByType<FollowCamera>();
                    if (fc) fc.yaw = p.Length > 2 ? p[2] : 0;
                }
            }
            if ((AutoCapture.StartMap() ?? "Phulera") == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) spawnUsed = true;
            // This runs after the debug spawn, so a doorway arrival overrides -spawn.
            SceneLink.PlaceArrivingPlayer(player);
        }

        void Update()
        {
            // Interactables created between rescans are missed until the next one, and destroyed
            // ones are skipped by the null check below.
            if (all == null || Time.time > rescanAt)
            {
                all = Object.FindObjectsByType<Interactable>(FindObjectsSortMode.None);
                rescanAt = Time.time + 2f;
            }

            var hud = Hud.Get();
            if (player.Busy)
            {
                // While an action runs there is no focus search; "Move to get up" appears only
                // once the player has arrived and is allowed to leave.
                hud.ShowPrompt(player.Arrived && player.CanLeave ? "Move to get up" : "");
                return;
            }

            focus = null;
            float best = float.MaxValue;
            // focus is cleared before this check, so a press while airborne does nothing.
            if (!player.Grounded) { hud.ShowPrompt(""); return; }
            foreach (var it in all)
            {
                if (!it || it.occupied) continue;
                var d = it.transform.position - transform.position;
                // A vertical gap over 1.4 m puts the prop on another floor, so it is ignored even
                // when it is close horizontally.
                if (Mathf.Abs(d.y) > 1.4f) continue;
                d.y = 0;
                var dist = d.magnitude;
                if (dist > it.radius) continue;
                // Slight preference for what is roughly in front.
                float facing = dist < 0.4f ? 1f : Vector3.Dot(transform.forward, d / dist);
                var score = dist - facing * 0.8f;
                // InReach is tested last because its linecasts are the costliest check.
                if (facing > -0.2f && score < best && InReach(it))
                {
                    best = score;
                    focus = it;
                }
            }

            hud.ShowPrompt(focus ? focus.Prompt : "");

            bool fire = Keyboard.current?.eKey.wasPressedThisFrame == true ||
                        Gamepad.current?.buttonWest.wasPressedThisFrame == true ||
                        TouchInput.Use;
            // Auto-interact fires once, after autoAt seconds in the level. It picks the nearest
            // interactable whose name contains the given text, ignoring radius, occupied and line
            // of sight, and it still waits until the player is not busy and is grounded, because
            // of the early returns above.
            if (!string.IsNullOrEmpty(autoInteract) && Time.timeSinceLevelLoad > autoAt)
            {
                float b = float.MaxValue; focus = null;
                foreach (var it in all)
                    if (it && it.name.Contains(autoInteract) && (it.transform.position - transform.position).sqrMagnitude < b)
                    { b = (it.transform.position - transform.position).sqrMagnitude; focus = it; }
                autoInteract = null;
                fire = focus != null;
            }
            if (fire && focus) Use(focus);
        }


        /// <summary>True if there's a clear line from the player to the prop (2 mid-body rays — two so a wide
        /// prop can't hide behind one pole). Skipping this let you activate stuff through walls.</summary>
        bool InReach(Interactable it)
        {
            var from = transform.position + Vector3.up * 1.2f;
            var to = (it.anchor ? it.anchor : it.transform).position;
            // Rays go from chest height to two heights above the anchor. They skip layer 2 (Ignore
            // Raycast), the blocker layer and triggers, and the prop is in reach if either ray is
            // clear or first hits something inside the prop's own hierarchy.
            foreach (var h in new[] { 0.9f, 1.4f })
                if (!Physics.Linecast(from, to + Vector3.up * h, out var w, ~(1 << 2 | 1 << PropSet.BlockerLayer), QueryTriggerInteraction.Ignore)
                    || w.transform.IsChildOf(it.transform))
                    return true;
            return false;
        }

        void Use(Interactable it)
        {
            var hud = Hud.Get();

            // Pumps and ladders are dispatched before the cost check, so they are never charged
            // here and occupied is not set for them.
            var pump = it.GetComponentInParent<HandPumpStation>();
            if (pump)
            {
                pump.Use(player, it);
                return;
            }

            var ladder = it.GetComponent<Ladder>();
            if (ladder) { ladder.Use(player, it); return; }

            // GameState.Spend is called only for a positive cost; when it fails the player sees a
            // toast and nothing else happens.
            if (it.cost > 0 && !GameState.Spend(it.cost))
            {
                hud.Toast($"Paise kam hain! Need ₹{it.cost}", 2.8f);
                return;
            }
            if (it.cost > 0) Sfx.Coin(transform.position);

            // Marking the prop occupied here keeps the focus search from offering it again until
            // the Perform callback clears it.
            it.occupied = true;
            Debug.Log($"[Interact] {it.name} anchor {(it.anchor ? it.anchor.position : it.transform.position)} fwd {(it.anchor ? it.anchor.forward : it.transform.forward)} player {transform.position}");
            if (it.showWhileUsing) it.showWhileUsing.SetActive(true);
            // A zero-duration action shows its message at once, while a timed action shows it in
            // the completion callback below.
            if (it.duration <= 0 && !string.IsNullOrEmpty(it.doneMessage))
                hud.Toast(it.doneMessage, 2.8f);
            if (it.vendor) it.vendor.Serve(transform, 3f);
            player.Perform(it.actionId, it.anchor ? it.anchor : it.transform, it.duration, it.handProp, it.handPropHeight, () =>
            {
                it.occupied = false;
                if (it.showWhileUsing) it.showWhileUsing.SetActive(false);
                if (it.duration > 0 && !string.IsNullOrEmpty(it.doneMessage))
                    hud.Toast(it.doneMessage, 2.8f);
            });
        }
    }

    /// <summary>Tiny built-in sound effects, so actions aren't silent.</summary>
    public static class Sfx
    {
        static AudioClip coin;

        public static void Coin(Vector3 at)
        {
            if (!coin)
            {
                // A short two-note chime, generated rather than shipped as a file.
                int n = 22050;
                // 22050 samples at 44100 Hz make a half-second mono clip.
                var data = new float[n];
                for (int i = 0; i < n; i++)
                {
                    float t = i / 44100f;
                    float env = Mathf.Exp(-t * 14f);
                    float s = Mathf.Sin(t * 2f * Mathf.PI * 1568f) * env;
                    // The second note starts at 0.09 s with its own slower decay; by then the
                    // first note's envelope exp(-14·0.09) has fallen to about 0.28.
                    float second = t > 0.09f ? Mathf.Sin(t * 2f * Mathf.PI * 2093f) * Mathf.Exp(-(t - 0.09f) * 9f) : 0f;
                    // Scaling by 0.35 keeps the summed peak, about 1.28 at the second note's
                    // onset, near 0.45, well under full scale.
                    data[i] = (s + second) * 0.35f;
                }
                coin = AudioClip.Create("coin", n, 1, 44100, false);
                coin.SetData(data, 0);
            }
            // PlayClipAtPoint plays the cached clip one unit above the given point at 0.8 volume.
            AudioSource.PlayClipAtPoint(coin, at + Vector3.up, 0.8f);
        }
    }
}
