/*
 * Places an orbit camera around a target once per LateUpdate. Touch, locked-mouse and gamepad
 * input add to yaw and pitch, and the mouse wheel changes distance. Once the player has arrived
 * and no look input has come for a second, the camera eases back behind them. Start applies
 * command-line overrides and takes its starting yaw from the target. Each frame a sphere cast from
 * a point above the target shortens the distance when something is in the way. Escape unlocks the
 * cursor and a left click relocks it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bihar
{
    /// Third-person orbit camera. Keyboard/mouse, touch and gamepad right stick.
    public class FollowCamera : MonoBehaviour
    {
        public Transform target;
        public float distance = 3.4f;
        public float minDistance = 1.2f;
        public float maxDistance = 12f;    // raised at runtime when a wider distance is asked for
        public float height = 1.45f;
        public float pitch = 12f;
        public float mouseSensitivity = 0.12f;
        public float padSensitivity = 140f;
        /// <summary>
        /// Every layer except 2 and PropSet.BlockerLayer, so the occlusion cast passes through
        /// those two layers.
        /// </summary>
        public LayerMask collisionMask = ~((1 << 2) | (1 << PropSet.BlockerLayer));
        public float yaw;

        float currentDistance;
        PlayerController player;
        float camSide;

        // dev:  -camdist <metres>   start the camera pulled out by default
        //       -campitch <degrees> start it pitched up/down
        void Start()
        {
            var args = System.Environment.GetCommandLineArgs();
            // Stopping one short keeps args[i + 1] in range, so a flag given as the last argument
            // is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                // Raising maxDistance stops the scroll clamp in LateUpdate from pulling the
                // distance back under the requested value.
                if (args[i] == "-camdist" && float.TryParse(args[i + 1], out var d)) { distance = d; maxDistance = Mathf.Max(maxDistance, d); }
                if (args[i] == "-campitch" && float.TryParse(args[i + 1], out var p)) pitch = p;
            }
            // Starting at the full distance avoids a first-frame ease outward from the focus
            // point.
            currentDistance = distance;

            if (target) player = target.GetComponent<PlayerController>();
            // camSide is captured only when the side is locked; otherwise the auto-follow reads
            // player.cameraSide live each frame.
            if (player && player.camSideLocked) camSide = player.cameraSide;
            if (target) yaw = target.eulerAngles.y;    // behind the player on spawn
            if (!Application.isBatchMode && !TouchControls.Wanted)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        void LateUpdate()
        {
            if (!target) return;
            var mouse = Mouse.current;
            var kb = Keyboard.current;
            var pad = Gamepad.current;

            if (kb != null && kb.escapeKey.wasPressedThisFrame)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            if (mouse != null && mouse.leftButton.wasPressedThisFrame && !TouchInput.Active)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }

            if (TouchInput.Active && TouchInput.Look.sqrMagnitude > 0f)
            {
                // A swipe the full screen height turns 180 degrees, so at 1080 px one pixel is
                // about 0.17 degrees; the Max guards against a zero height.
                float toDeg = 180f / Mathf.Max(Screen.height, 1);
                yaw += TouchInput.Look.x * toDeg;
                pitch = Mathf.Clamp(pitch - TouchInput.Look.y * toDeg, -20f, 70f);
                lastLook = Time.time;
            }

            if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
            {
                Vector2 d = mouse.delta.ReadValue() * mouseSensitivity;
                if (d.sqrMagnitude > 0.01f) lastLook = Time.time;
                yaw += d.x;
                pitch = Mathf.Clamp(pitch - d.y, -20f, 70f);
                // A wheel step of 120 moves the camera 1.2 m closer, kept within minDistance and
                // maxDistance.
                distance = Mathf.Clamp(distance - mouse.scroll.ReadValue().y * 0.01f, minDistance, maxDistance);
            }
            if (pad != null)
            {
                // Full stick deflection turns 140 degrees per second, whatever the frame rate.
                Vector2 d = pad.rightStick.ReadValue() * padSensitivity * Time.deltaTime;
                if (d.sqrMagnitude > 0f) lastLook = Time.time;
                yaw += d.x;
                pitch = Mathf.Clamp(pitch - d.y, -20f, 70f);
            }

            // Once the player has arrived, the camera comes around behind them, gently,
            // unless they looked around within the last second.
            float height = this.height;
            float dist = this.distance;
            if (player && player.Arrived && Time.time - lastLook > 1f)
            {
                float behind = target.eulerAngles.y + 180f + 35f * (player.camSideLocked ? camSide : player.cameraSide);
                // This gives frame-rate-independent smoothing: at 60 fps k is about 0.036 per
                // frame.
                float k = 1f - Mathf.Exp(-Time.deltaTime * 2.2f);
                yaw = Mathf.LerpAngle(yaw, behind, k);
                pitch = Mathf.Lerp(pitch, 8f, k);
                dist = Mathf.Min(this.distance, 2.8f);
                if (player.CanLeave) height -= 0.45f;     // low angle
            }

            var focus = target.position + Vector3.up * height;
            var rot = Quaternion.Euler(pitch, yaw, 0f);
            var dir = rot * Vector3.back;

            float want = dist;
            // If the 0.25 m sphere hits something, the camera stops 0.1 m short of it, and never
            // closer than 0.6 m.
            if (Physics.SphereCast(focus, 0.25f, dir, out var hit, dist, collisionMask,
                                   QueryTriggerInteraction.Ignore))
                want = Mathf.Max(0.6f, hit.distance - 0.1f);
            // The camera jumps in at once so the view isn't blocked, but eases back out at a rate
            // of 4 per second.
            currentDistance = want < currentDistance
                ? want                                                       // snap in on occlusion
                : Mathf.Lerp(currentDistance, want, 1f - Mathf.Exp(-Time.deltaTime * 4f));

            transform.SetPositionAndRotation(focus + dir * currentDistance, rot);
        }
        /// <summary>
        /// Starting at -10 lets the auto-follow act from the first frames, before any look input.
        /// </summary>
        float lastLook = -10f;
    }
}
