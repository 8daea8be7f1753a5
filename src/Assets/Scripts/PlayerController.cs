using UnityEngine;
using UnityEngine.InputSystem;

namespace Bihar
{
    /// Third person controller: WASD/stick moves, camera relative, Shift runs,
    /// C toggles sneak, Space jumps.
    [RequireComponent(typeof(CharacterController))]
    public class PlayerController : MonoBehaviour
    {
        public Transform cameraRig;
        public Animator animator;
        public Transform[] leftLimbs;
        public Transform[] rightLimbs;

        [Tooltip("Standing height of the character model in metres (average young man in Bihar: about 1.68 m)")]
        public float targetHeight = 1.68f;

        static readonly int SpeedId = Animator.StringToHash("Speed");
        static readonly int GroundedId = Animator.StringToHash("Grounded");
        static readonly int SneakId = Animator.StringToHash("Sneak");
        static readonly int ActionId = Animator.StringToHash("Action");
        /// <summary>
        /// Read once, when the class is first used, from the process command line.
        /// </summary>
        static readonly bool logHits = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-loghits") >= 0;
        public float walkSpeed = 1.6f;   // amble
        public float runSpeed = 15f;
        public float sneakSpeed = 1.2f;
        public float jumpSpeed = 4.6f;
        public float gravity = -18f;
        public float turnSpeed = 12f;

        CharacterController cc;
        Vector3 velocity;
        float phase, lastGrounded;
        bool sneaking;
        int action;                // animator pose id, 0 = none
        Transform anchor;          // anchor of the current pose; set while busy
        float performEnd, performStart;
        bool performOpenEnded;
        System.Action performDone;
        Vector3 performFromPos;
        Quaternion performFromRot;

        public float Speed { get; private set; }
        /// <summary>
        /// A 0.15 s grace after leaving the ground. Setting lastGrounded to -1 closes it at once.
        /// </summary>
        public bool Grounded => Time.time - lastGrounded < 0.15f;
        public bool Busy => anchor != null;
        public bool CanLeave => Busy && performOpenEnded;

        /// Set when the camera side was fixed from the command line.
        [System.NonSerialized] public bool camSideLocked;
        GameObject held;   // prop in the hand during a pose
        [System.NonSerialized] public Transform handTarget;   // world point the right hand reaches for, set per frame by game logic
        [System.NonSerialized] public Transform leftHandTarget;   // world point the left hand reaches for
        [System.NonSerialized] public float handWeight;        // 0..1
        [System.NonSerialized] public float bendExtra;         // degrees of extra forward lean while reaching below the waist
        [System.NonSerialized] public float cupRoll;           // degrees both hands roll a shared cup, opposite ways
        [System.NonSerialized] public Transform cupRight;      // when both set and cupWeight > 0, both hands hold this cup instead of normal IK
        [System.NonSerialized] public Transform cupLeft;
        [System.NonSerialized] public float cupWeight;
        float drinkWeight, drinkTime;
        Vector3 cupGoal, cupCorrection;
        bool cupGoalIsRim, cupGoalActive;
        Vector3 slideOff;     // velocity forced while sliding off a wall/shallow-angled surface
        float slideOffUntil;
        float fallTop;        // highest ground Y reached this fall, to detect a hard landing
        Vector3 vaultFrom, vaultTo;
        float vaultPeak, vaultT = -1f; // active while 0..1 during a vault

        void Awake()
        {
            cc = GetComponent<CharacterController>();
            if (!animator) animator = GetComponentInChildren<Animator>();
            if (animator)
            {
                var relay = animator.gameObject.AddComponent<IKRelay>();
                relay.player = this;
            }
            // headless test hooks: -autowalk <seconds>, -autoaction <id>, -camside <side>, -autowalkat <seconds>, -autojump <seconds>
            var args = System.Environment.GetCommandLineArgs();
            // The loop stops one short so args[i + 1] always exists. A flag given as the last
            // argument is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-autowalk" && float.TryParse(args[i + 1], out float secs)) autoWalkUntil = secs;
                if (args[i] == "-autoaction" && int.TryParse(args[i + 1], out int a)) action = a;
                if (args[i] == "-camside" && float.TryParse(args[i + 1], out float side)) { cameraSide = side; camSideLocked = true; }
                if (args[i] == "-autowalkat" && float.TryParse(args[i + 1], out float at)) autoWalkAt = at;
                if (args[i] == "-autojump" && float.TryParse(args[i + 1], out float jat)) autoJumpAt = jat;
            }
        }

        /// <summary>
        /// These initializers run when the object is constructed, before Awake, so the values
        /// parsed there are kept. -1 means off.
        /// </summary>
        float autoWalkUntil = -1f, oneShotReset = -1f;
        float autoJumpAt = -1f, autoWalkAt = -1f;
        [System.NonSerialized] public float cameraSide = 1f;

        System.Collections.IEnumerator Start()
        {
            if (!animator || !animator.isHuman) yield break;
            yield return null; // let other components finish their first-frame setup
            yield return null;
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            if (!head) yield break;
            // 0.11 m in world units is added above the head bone. Example: a head bone 1.50 m
            // above the root at scale 1 gives 1.61 m, so the factor is 1.68 / 1.61 ≈ 1.04.
            float current = head.position.y - transform.position.y + 0.11f * animator.transform.lossyScale.y;
            float factor = targetHeight / current;
            animator.transform.localScale *= factor;
            Debug.Log($"[PlayerController] model height {current:0.00} m, scaled x{factor:0.00} to {targetHeight:0.00} m");
        }

        void Update()
        {
            var kb = Keyboard.current;
            Vector2 input = Vector2.zero;
            bool run = false;
            bool jump = false;
            if (kb != null)
            {
                input.y = (kb.wKey.isPressed || kb.upArrowKey.isPressed ? 1 : 0) - (kb.sKey.isPressed || kb.downArrowKey.isPressed ? 1 : 0);
                input.x = (kb.dKey.isPressed || kb.rightArrowKey.isPressed ? 1 : 0) - (kb.aKey.isPressed || kb.leftArrowKey.isPressed ? 1 : 0);
                run = kb.leftShiftKey.isPressed || kb.rightShiftKey.isPressed;
                jump = kb.spaceKey.wasPressedThisFrame;
                if (kb.cKey.wasPressedThisFrame) sneaking = !sneaking;
                // 1-8 strike a pose; moving ends it.
                for (int k = 1; k <= 8; k++)
                    if (kb[Key.Digit1 + k - 1].wasPressedThisFrame) StartAction(k);
            }

            var pad = Gamepad.current;
            // The gamepad stick is read only when the keyboard gave no direction, but its run and
            // jump add to the keyboard's.
            if (pad != null && input == Vector2.zero)
            {
                input = pad.leftStick.ReadValue();
                run |= pad.leftStickButton.isPressed || pad.rightTrigger.isPressed;
                jump |= pad.buttonSouth.wasPressedThisFrame;
            }

            // on-screen controls (touch or mouse), so the game works without a keyboard
            if (TouchInput.Active)
            {
                if (input == Vector2.zero) input = TouchInput.Move;
                run |= TouchInput.Run;
                jump |= TouchInput.Jump;
                // Sneak toggles on every frame the touch control reports it.
                if (TouchInput.Sneak) sneaking = !sneaking;
            }

            // headless testing walk
            if (Time.timeSinceLevelLoad < autoWalkUntil) { input = Vector2.up; run = true; }
            // A 0.4 s forward burst, used only when autoWalkAt is positive.
            if (autoWalkAt > 0 && Time.timeSinceLevelLoad > autoWalkAt && Time.timeSinceLevelLoad < autoWalkAt + 0.4f) input = Vector2.up;               // timed walk burst on command
            // Fires once, then disarms itself.
            if (autoJumpAt > 0 && Time.timeSinceLevelLoad > autoJumpAt) { jump = true; autoJumpAt = -1f; }
            // Only lengths over 1 are normalized: diagonal keys give 0.707 per axis, and a partly
            // tilted stick keeps its partial speed.
            if (input.sqrMagnitude > 1f) input.Normalize();

            if (Busy)
            {
                UpdatePerform(input.sqrMagnitude > 0.01f || jump);
                return;
            }
            // Any movement or jump ends a held pose.
            if (input.sqrMagnitude > 0.01f || jump) action = 0;
            // The one-shot pose 7 clears itself after 0.5 s.
            if (oneShotReset > 0 && Time.time > oneShotReset) { action = 0; oneShotReset = -1f; }

            Vector3 fwd = cameraRig ? Vector3.ProjectOnPlane(cameraRig.forward, Vector3.up).normalized : Vector3.forward;
            // Cross(up, forward) points to his right in Unity's left-handed axes.
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            float target = sneaking ? sneakSpeed : (run ? runSpeed : walkSpeed);
            Vector3 move = (fwd * input.y + right * input.x) * target;

            // This is frame-rate independent smoothing at rate 10. At 60 fps each frame closes
            // about 15 % of the gap.
            Vector3 horizontal = Vector3.Lerp(new Vector3(velocity.x, 0, velocity.z), move, 1 - Mathf.Exp(-Time.deltaTime * 10f));
            // During a slide-off the forced push replaces player input for 0.3 s.
            if (Time.time < slideOffUntil) horizontal = slideOff;
            velocity.x = horizontal.x;
            velocity.z = horizontal.z;

            // A vault moves the transform directly with the controller disabled, so it must skip
            // cc.Move and the ground logic. UpdateVault feeds the animator itself.
            if (vaultT >= 0f) { UpdateVault(); return; }

            if (cc.isGrounded)
            {
                lastGrounded = Time.time;
                // A small constant downward speed keeps the controller touching the ground, so
                // isGrounded stays true on the next Move.
                velocity.y = -2f;
                // Jumping is blocked during a slide-off. TryVault gets the first chance, so a jump
                // at a low wall becomes a vault instead of a hop.
                if (jump && Time.time >= slideOffUntil && !TryVault(horizontal))
                {
                    velocity.y = jumpSpeed;
                    lastGrounded = -1f; // close the coyote window immediately so autojump never re-fires in the air
                }
            }
            velocity.y += gravity * Time.deltaTime;

            // Read before Move, this is the grounded state left by the previous frame's Move. It
            // is false only if he was in the air until now.
            bool wasGrounded = cc.isGrounded;
            Vector3 posBefore = transform.position;
            cc.Move(velocity * Time.deltaTime);
            // Standing on land-layer ground at feet level stalls him; push off sideways
            // so he slides away instead.
            if (cc.isGrounded && Time.time >= slideOffUntil && Physics.SphereCast(transform.position + Vector3.up * (cc.radius + 0.1f), cc.radius * 0.9f, Vector3.down, out var wallHit, 0.25f, 1 << LandLayer, QueryTriggerInteraction.Ignore))
            {
                Vector3 outward = transform.position - wallHit.collider.bounds.center;
                outward.y = 0;
                // This falls back to backing away when he stands over the collider's centre, where
                // the direction would be zero.
                if (outward.sqrMagnitude < 0.0001f) outward = -transform.forward;
                // 2.4 m/s for 0.3 s pushes him about 0.72 m.
                slideOff = outward.normalized * 2.4f;
                slideOffUntil = Time.time + 0.3f;
            }
            // track the drop from the last ledge so a hard landing can knock him out cold
            if (!cc.isGrounded)
            {
                fallTop = Mathf.Max(fallTop, transform.position.y);
            }
            else
            {
                // Only a landing from the air counts. Example: a top of 10 m and landing at 4 m is
                // a 6 m drop, which is over 4.5 m, so he is knocked down.
                if (!wasGrounded && fallTop - transform.position.y > 4.5f) HardLanding(fallTop - transform.position.y);
                // Once on the ground, the fall reference is reset to the current height.
                fallTop = transform.position.y;
                // Updated only while grounded, so it always holds a spot where he stood.
                lastFreeSpot = transform.position;
            }
            Vector3 moved = transform.position - posBefore;
            moved.y = 0;
            // Guards against a zero deltaTime, as when paused.
            float realSpeed = Time.deltaTime > 0 ? moved.magnitude / Time.deltaTime : 0;
            // Speed takes the smaller of intended and actual, so pushing into a wall reads as
            // slow.
            Speed = Mathf.Min(horizontal.magnitude, realSpeed);
            // CharacterController stops dead against walls: if blocked, carry only the speed actually moved
            if (realSpeed < horizontal.magnitude * 0.5f)
            {
                velocity.x = moved.x / Mathf.Max(Time.deltaTime, 0.0001f);
                velocity.z = moved.z / Mathf.Max(Time.deltaTime, 0.0001f);
            }

            // He turns only above 0.2 m/s, so standing still keeps his facing and avoids
            // normalizing a near-zero vector.
            if (Speed > 0.2f)
            {
                Quaternion look = Quaternion.LookRotation(horizontal.normalized, Vector3.up);
                transform.rotation = Quaternion.Slerp(transform.rotation, look, 1 - Mathf.Exp(-Time.deltaTime * turnSpeed));
            }

            if (animator)
            {
                // sneak speed is rescaled to the gait; above 5.5 m/s the whole animation plays faster
                float anim = sneaking ? Speed / sneakSpeed * 1.6f : Speed;
                animator.SetFloat(SpeedId, anim, 0.08f, Time.deltaTime);
                animator.SetBool(GroundedId, Grounded);
                animator.SetBool(SneakId, sneaking && Speed > 0.1f);
                animator.SetInteger(ActionId, action);
                // The playback speed only changes with no pose. Example: 11 m/s plays at 2×, and
                // anything above 12.1 m/s is capped at 2.2×.
                animator.speed = action == 0 && Speed > 5.5f ? Mathf.Min(Speed / 5.5f, 2.2f) : 1f;
            }
            else AnimateLimbs();
        }

        void ApplyBend()
        {
            if (bendExtra <= 0.01f) return;
            // bow forward around the axis across his facing, keeping the feet planted
            var fwd = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            var sideAxis = Vector3.Cross(Vector3.up, fwd);
            // k scales the hip shift so that a 70° bend gives 0.16 m back and 0.07 m down. At 35°,
            // k = 0.5 gives 0.08 m back and 0.035 m down.
            float k = bendExtra / 70f;
            var goals = new[] { AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot };
            var pos = new Vector3[2];
            var rot = new Quaternion[2];
            // The foot IK is read before the body is moved and then pinned back at full weight, so
            // the feet stay where the animation put them.
            for (int g = 0; g < 2; g++) { pos[g] = animator.GetIKPosition(goals[g]); rot[g] = animator.GetIKRotation(goals[g]); }
            // 55 % of the bend tilts the whole body, and the other 45 % is split over the spine
            // bones. Example: at 40° the body tilts 22°, and Spine, Chest and UpperChest add 7.2°,
            // 6.3° and 4.5°.
            animator.bodyRotation = Quaternion.AngleAxis(bendExtra * 0.55f, sideAxis) * animator.bodyRotation;
            animator.bodyPosition += -fwd * 0.16f * k - Vector3.up * 0.07f * k;          // drawn back, settling down
            for (int g = 0; g < 2; g++)
            {
                animator.SetIKPositionWeight(goals[g], 1f);
                animator.SetIKPosition(goals[g], pos[g]);
                animator.SetIKRotationWeight(goals[g], 1f);
                animator.SetIKRotation(goals[g], rot[g]);
            }
            // spread the rest of the bow over the spine bones
            var parts = new (HumanBodyBones bone, float share)[]
            {
                (HumanBodyBones.Spine, 0.4f), (HumanBodyBones.Chest, 0.35f), (HumanBodyBones.UpperChest, 0.25f)
            };
            foreach (var part in parts)
            {
                var t = animator.GetBoneTransform(part.bone);
                // Bones the rig lacks (UpperChest is optional on humanoids) are skipped, so only
                // part of the 45 % is applied.
                if (!t || !t.parent) continue;
                var world = Quaternion.AngleAxis(bendExtra * 0.45f * part.share, sideAxis) * t.rotation;
                // SetBoneLocalRotation takes a local rotation, so the world result is converted
                // into the parent's space.
                animator.SetBoneLocalRotation(part.bone, Quaternion.Inverse(t.parent.rotation) * world);
            }
        }

        /// Drive an arm toward a moving target point, called by whatever decides the hand position.
        public void ApplyHandIK()
        {
            if (!animator || !animator.isHuman) return;
            ApplyBend();
            // Holding a cup with both hands takes precedence over single-hand targets, drinking
            // and the seated lift. The bend is still applied first.
            if (cupRight && cupLeft && cupWeight > 0f)
            {
                // one cup, both hands: each hand goes to its grip point, rolled opposite ways
                foreach (var hand in new[] { (goal: AvatarIKGoal.RightHand, anchor: cupRight, side: 1f), (goal: AvatarIKGoal.LeftHand, anchor: cupLeft, side: -1f) })
                {
                    animator.SetIKPositionWeight(hand.goal, cupWeight);
                    animator.SetIKPosition(hand.goal, hand.anchor.position);
                    var rot = animator.GetIKRotation(hand.goal);
                    animator.SetIKRotationWeight(hand.goal, cupWeight);
                    animator.SetIKRotation(hand.goal, Quaternion.AngleAxis(cupRoll * hand.side, transform.forward) * rot);
                }
                animator.SetLookAtWeight(0f);
                return;
            }
            // A missing target forces the weight to 0, so a weight from an earlier frame cannot
            // pull the hand.
            float right = handTarget ? handWeight : 0f;
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, right);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            if (handTarget) { animator.SetIKPosition(AvatarIKGoal.RightHand, handTarget.position); animator.SetIKRotation(AvatarIKGoal.RightHand, handTarget.rotation); }
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 0f);
            animator.SetLookAtWeight(0f);
            float left = leftHandTarget ? handWeight : 0f;
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, left);
            animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            if (leftHandTarget)
            {
                var goal = leftHandTarget.position;
                // With a prop held, the stored goal is what LateUpdate measures against. The hand
                // itself is sent to the goal plus the measured correction.
                if (held)
                {
                    // steer by the prop's measured offset so the prop, not the hand bone,
                    // meets the target
                    cupGoal = goal;
                    cupGoalIsRim = false;
                    cupGoalActive = true;
                    goal += cupCorrection;
                }
                animator.SetIKPosition(AvatarIKGoal.LeftHand, goal);
            }
            else if (held && action == 2) DrinkIK();
            else if (action == 4 && Arrived && !handTarget)                       // lift both hands a little while seated
            {
                foreach (var goalId in new[] { AvatarIKGoal.LeftHand, AvatarIKGoal.RightHand })
                {
                    animator.SetIKPositionWeight(goalId, 1f);
                    animator.SetIKPosition(goalId, animator.GetIKPosition(goalId) + Vector3.up * 0.06f);
                }
            }
        }

        void DrinkIK()
        {
            var head = animator.GetBoneTransform(HumanBodyBones.Head);
            if (!head) return;
            Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            // raise the cup from below the chin to the lips over ~0.8 s
            Vector3 low = head.position + fwd * 0.13f + Vector3.up * 0.03f;
            Vector3 rim = transform.position + Vector3.up * 1.15f + fwd * 0.30f - side * 0.05f;   // a little left of centre, on the holding hand's side
            // SmoothStep clamps its input: at drinkTime 0 the goal is the rim point, and from 0.8
            // s on it is the point by the head.
            cupGoal = Vector3.Lerp(rim, low, Mathf.SmoothStep(0, 1, drinkTime / 0.8f));
            cupGoalIsRim = true;    // aim the prop's rim, not its base
            cupGoalActive = true;
            // The drink weight reaches full in 0.25 s.
            drinkWeight = Mathf.MoveTowards(drinkWeight, 1f, Time.deltaTime * 4f);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, drinkWeight);
            animator.SetIKHintPosition(AvatarIKHint.LeftElbow, transform.position + Vector3.up * 1.15f - side * 0.40f + fwd * 0.05f);
            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, drinkWeight);
            animator.SetIKPosition(AvatarIKGoal.LeftHand, cupGoal + cupCorrection);
            // The look-at starts at 0.7 s and reaches full weight by 1.3 s.
            float look = Mathf.SmoothStep(0, 1, (drinkTime - 0.7f) / 0.6f);
            animator.SetLookAtWeight(look, 0.25f * look, 0.8f * look, 0f, 0.6f);
            animator.SetLookAtPosition(head.position + fwd * 1f + Vector3.up * 1.1f);
        }

        /// Measures where the held prop's rim or base actually sits and moves the hand
        /// correction part of the way toward the goal for next frame.
        void LateUpdate()
        {
            // With no prop or no goal this frame, the correction resets, so no offset lingers into
            // a later grip.
            if (!held || !cupGoalActive) { cupCorrection = Vector3.zero; cupGoalActive = false; return; }
            // The goal must be re-armed every frame by the IK pass. Without that, the next
            // LateUpdate clears the correction.
            cupGoalActive = false;
            Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            var bounds = PropSet.Bounds(held);
            // The rim point is the top of the bounds, pulled back toward him by its half-depth
            // along his facing. The base point is the bottom centre.
            Vector3 actual = cupGoalIsRim
                ? new Vector3(bounds.center.x, bounds.max.y, bounds.center.z) - fwd * bounds.extents.z
                : new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            // This moves 35 % of the error per frame, capped at 0.5 m in total. Example: a 0.1 m
            // miss adds 0.035 m the first frame and then shrinks frame by frame.
            cupCorrection = Vector3.ClampMagnitude(cupCorrection + (cupGoal - actual) * 0.35f, 0.5f);
        }

        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (logHits && Time.frameCount % 10 == 0) Debug.Log($"[Hit] {hit.collider.name} layer {hit.collider.gameObject.layer} normal {hit.normal} parent {hit.collider.transform.parent?.name}");
            if (Busy) return;
            if (hit.collider.gameObject.layer != LandLayer || hit.point.y > transform.position.y + cc.radius) return;
            // a sheer wall or steep-backed wedge he would otherwise stall on; push off sideways
            Vector3 outward = transform.position - hit.collider.bounds.center;
            outward.y = 0;
            if (outward.sqrMagnitude < 0.0001f) outward = -transform.forward;
            slideOff = outward.normalized * 2.4f;
            slideOffUntil = Time.time + 0.3f;
        }

        /// Jumping at a low wall or railing in front vaults him over it: the top must be
        /// 0.35-1.35 m above his feet, the far side must drop away and leave room for him,
        /// then he follows a short arc to just above the top on the far side.
        bool TryVault(Vector3 moving)
        {
            // He must already be moving at about 0.71 m/s or more horizontally, since 0.71² is
            // about 0.5.
            if (moving.sqrMagnitude < 0.5f) return false;
            Vector3 dir = moving.normalized;
            Vector3 feet = transform.position;
            // The wall must be met by a 0.2 m sphere at 0.7 m height within 0.9 m ahead.
            if (!Physics.SphereCast(feet + Vector3.up * 0.7f, 0.2f, dir, out var wall, 0.9f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) return false;

            // The probe sits 8 cm beyond the wall face and casts down from 1.6 m above the feet
            // for 1.7 m, so it reaches 0.1 m below the feet.
            Vector3 probe = wall.point + dir * 0.08f;
            probe.y = feet.y + 1.6f;
            if (!Physics.Raycast(probe, Vector3.down, out var top, 1.7f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore)) return false;
            float rise = top.point.y - feet.y;
            if (rise < 0.35f || rise > 1.35f) return false;   // too low to be worth vaulting, too high to make it over

            // The landing is 0.75 m past the wall face and 0.15 m above its top.
            Vector3 landing = wall.point + dir * 0.75f;
            landing.y = top.point.y + 0.15f;
            // If no ground is found within 2 m below the landing, the vault still goes ahead.
            if (Physics.Raycast(landing + Vector3.up * 0.1f, Vector3.down, out var ground, 2f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore) && ground.point.y > top.point.y - 0.3f)
                return false;   // the ground beyond is about as high as the top: no drop to vault over

            float r = cc.radius;
            // A full-height capsule at the landing must be empty, or the vault is refused.
            if (Physics.CheckCapsule(landing + Vector3.up * (r + 0.05f), landing + Vector3.up * (cc.height - r), r, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                return false;

            vaultFrom = feet;
            vaultTo = landing;
            vaultPeak = top.point.y + 0.35f;
            vaultT = 0f;
            // The controller is off for the arc so transform.position can be set directly.
            // UpdateVault turns it back on when t reaches 1.
            cc.enabled = false;
            lastGrounded = -1f;
            // Any fall after the vault is measured from the arc's peak, not from where he jumped.
            fallTop = vaultPeak;   // measure any fall from the top of the arc
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            if (animator) animator.SetBool(GroundedId, false);
            return true;
        }

        void UpdateVault()
        {
            // The whole vault lasts 0.45 s whatever the frame rate.
            vaultT += Time.deltaTime / 0.45f;
            float t = Mathf.Clamp01(vaultT);
            // linear across, rising fast toward the peak, then easing down to the landing height
            Vector3 pos = Vector3.Lerp(vaultFrom, vaultTo, t);
            // The inner lerp rises along a quarter sine toward the peak, and the outer lerp blends
            // to the landing height by t². Example: at t = 0.5 the inner weight is 0.707 and the
            // outer weight is 0.25.
            pos.y = Mathf.Lerp(Mathf.Lerp(vaultFrom.y, vaultPeak, Mathf.Sin(t * Mathf.PI * 0.5f)), vaultTo.y, t * t);
            transform.position = pos;
            if (animator) { animator.SetBool(GroundedId, false); animator.SetFloat(SpeedId, 3f); }
            if (t >= 1f)
            {
                vaultT = -1f;
                cc.enabled = true;
                // He leaves the vault at 2.5 m/s along the vault direction with no vertical speed;
                // gravity takes over next frame.
                velocity = (vaultTo - vaultFrom).normalized * 2.5f;
                velocity.y = 0f;
            }
        }

        void HardLanding(float drop)
        {
            StartCoroutine(Knocked(drop));
        }

        System.Collections.IEnumerator Knocked(float drop)
        {
            // Disabling stops Update and LateUpdate; the coroutine keeps running on a disabled
            // component.
            enabled = false;
            velocity = Vector3.zero;
            Speed = 0;
            if (animator) { animator.SetFloat(SpeedId, 0); animator.SetInteger(ActionId, 5); }
            var hud = Hud.Get();
            // The fee is 30 for drops over 8 m, otherwise 10.
            int cost = drop > 8 ? 30 : 10;
            hud.Toast(drop > 8 ? $"Dhadaam! {drop:0} metre se gire. Malham-patti ₹{cost}" : "Ouch! Pair mud gaya.", 2.8f);
            yield return hud.Fade(0.85f, 0.25f);
            // The charge is capped at the money on hand, so it never goes below zero.
            GameState.Spend(Mathf.Min(cost, GameState.Money));
            yield return new WaitForSeconds(drop > 8 ? 1.2f : 0.4f);
            if (animator) animator.SetInteger(ActionId, 0);
            yield return hud.Fade(0, 0.6f);
            enabled = true;
            // Restarting the grace window makes him count as grounded straight away.
            lastGrounded = Time.time;
        }

        // --- seated poses ---

        public void Perform(int id, Transform at, float duration, System.Action done)
        {
            Perform(id, at, duration, null, 0, done);
        }

        /// Optional route points for the next walk; cleared when a pose starts.
        [System.NonSerialized] public Vector3[] nextVia;

        /// Walk to a standing/seating anchor, do the animation, leave. duration = how long he lingers (<=0 until you leave/tap)
        public void Perform(int id, Transform at, float duration, GameObject handProp, float handPropHeight, System.Action done)
        {
            // Setting anchor makes Busy true, so from the next frame Update hands control to
            // UpdatePerform.
            anchor = at;
            performDone = done;
            // A duration of zero or less means he stays until the player moves. Any timed pose
            // lasts at least 0.6 s.
            performOpenEnded = duration <= 0;
            performDuration = Mathf.Max(duration, 0.6f);
            pendingProp = handProp;
            pendingPropHeight = handPropHeight;
            pendingAction = id;
            action = 0;
            oneShotReset = -1f;
            velocity = Vector3.zero;
            sneaking = false;
            if (animator) { animator.SetBool(SneakId, false); animator.speed = 1f; }

            nextVia = null;
            // Only pose 4 is entered by backing in to sit.
            backIn = id == 4;
            // seated poses are entered from a point in front of the seat; standing ones on the floor at the anchor
            entry = backIn ? EntryPoint(at) : StandPoint(at, id);
            // re-enable the controller if his current spot is clear
            if (!cc.enabled && Free(transform.position)) cc.enabled = true;

            path.Clear();
            // int.MaxValue means there is no glided tail.
            slideFrom = int.MaxValue;
            bool direct = false;
            // start from his feet on the floor right where he is
            Vector3 pathStart = transform.position;
            pathStart.y = FloorAt(pathStart, 0.2f, pathStart.y);
            // The path search runs only with the controller enabled; otherwise route is null and
            // only the short direct glide above is possible.
            var route = cc.enabled
                ? LocalPath.Find(pathStart, entry, cc.radius, cc.height, out direct)
                : null;
            Vector3 lift = Vector3.up;
            if (route is { Count: > 0 })
            {
                path.AddRange(route);
                if (!direct)
                {
                    Vector3 last = path[path.Count - 1];
                    if (Vector3.Distance(Flat(last), Flat(entry)) > 0.9f || !LocalPath.LineClear(last + lift, entry + lift))
                    {
                        CantReach();
                        return;
                    }
                    slideFrom = path.Count;
                    path.Add(entry);
                }
            }
            else if (Vector3.Distance(Flat(transform.position), Flat(entry)) < 0.6f && LocalPath.LineClear(transform.position + lift, entry + lift))
            {
                slideFrom = 0;
                path.Add(entry);
            }
            else { CantReach(); return; }
            // drop every waypoint onto the floor below it
            for (int i = 0; i < path.Count; i++)
                path[i] = new Vector3(path[i].x, FloorAt(path[i], 0.35f, path[i].y), path[i].z);
            pphase = PerformPhase.Approach;
            phaseStart = Time.time;
            progressAt = Time.time;
            progressPos = transform.position;
            approachFrom = transform.position;
            performFromRot = transform.rotation;
        }

        static Vector3 Flat(Vector3 v) => new(v.x, 0, v.z);

        /// True if a character capsule (standing, floor to head) can slide from A to B without hitting anything.
        bool SweepClear(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            d.y = 0;
            float dist = d.magnitude;
            if (dist < 0.001f) return true;
            // The bottom of the capsule starts 0.4 m up, so floor, kerbs and low steps do not
            // block the sweep.
            float r = cc.radius * 0.8f;   // slightly narrower so the floor and brushed walls do not count
            Vector3 w0 = a + Vector3.up * (0.4f + r);
            Vector3 w1 = a + Vector3.up * (cc.height - r);
            return !Physics.CapsuleCast(w0, w1, r, d / dist, out _, dist, WorldMask, QueryTriggerInteraction.Ignore);
        }

        void CantReach([System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            Debug.Log($"[CantReach] line {line} pos {transform.position} entry {entry} phase {pphase}");
            Hud.Get().Toast("Wahan se nahi pahunch sakte. Ghoom ke jaao.", 2.8f);
            // performDone and anchor are cleared before the callback runs, so the callback sees
            // him as not busy and may start a new Perform without having it undone here.
            var done = performDone;
            performDone = null;
            anchor = null;
            action = 0;
            pendingProp = null;
            path.Clear();
            if (!cc.enabled) cc.enabled = true;
            done?.Invoke();
        }

        /// Where he stands to use this anchor: a little over half a metre in front of its seat,
        /// on the ground rather than at bench level.
        Vector3 EntryPoint(Transform at)
        {
            Vector3 forward = Vector3.ProjectOnPlane(at.forward, Vector3.up).normalized;
            Vector3 e = at.position + forward * 0.55f;
            e.y = FloorAt(e, 0.6f, at.position.y);
            return e;
        }

        bool backIn;
        Vector3 entry;
        int slideFrom = int.MaxValue;      // path[slideFrom..] runs through a ledge or fence and may be brushed; earlier steps are real floor
        float progressAt;
        Vector3 progressPos;

        /// True while he holds the pose at the anchor.
        public bool Arrived => Busy && pphase == PerformPhase.Act;

        static bool IsSeated(int id) => id == 4 || id == 5 || id == 6;

        /// Standing poses stand on the floor under the anchor; seated ones use the anchor itself.
        Vector3 StandPoint(Transform at, int id)
        {
            Vector3 p = at.position;
            // Seated poses keep the anchor's own height, so he sits at bench level.
            if (!IsSeated(id)) p.y = FloorAt(p, 0.35f, p.y);
            return p;
        }

        static float FloorAt(Vector3 p, float above, float fallback)
        {
            // The ray starts `above` metres up and reaches 1.5 m below p. With no hit, the
            // fallback height is returned.
            if (!Physics.Raycast(p + Vector3.up * above, Vector3.down, out var hit, above + 1.5f, WorldMask, QueryTriggerInteraction.Ignore))
                return fallback;
            return hit.point.y;
        }

        bool Free(Vector3 feet)
        {
            // A slightly narrower capsule lifted 8 cm keeps floor contact from counting as
            // blocked.
            float r = cc.radius * 0.95f;
            return !Physics.CheckCapsule(feet + Vector3.up * (r + 0.08f), feet + Vector3.up * (cc.height - r), r, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        }

        void UpdatePerform(bool wantsToMove)
        {
            if (animator) animator.SetBool(GroundedId, true);

            switch (pphase)
            {
                case PerformPhase.Approach:
                {
                    // An open-ended pose can be cancelled during the approach, after a 0.3 s
                    // grace.
                    if (performOpenEnded && wantsToMove && Time.time > phaseStart + 0.3f) { BeginLeave(); break; }
                    if (path.Count == 0) { Arrive(); break; }
                    var target = path[0];
                    Vector3 d = target - transform.position;
                    d.y = 0;
                    float dist = d.magnitude;
                    float stepSpeed = walkSpeed * 1.1f;
                    // only glide through the brushy tail of the path; earlier waypoints are walked
                    bool sliding = slideFrom <= 0 || !cc.enabled;
                    // When gliding, arrival is within one frame's step so the snap never jumps
                    // further than a normal step. When walking, arrival is within 0.12 m.
                    if (dist < (sliding ? stepSpeed * Time.deltaTime : 0.12f))
                    {
                        if (sliding) transform.position = target;
                        path.RemoveAt(0);
                        // With no slide segment, slideFrom starts at int.MaxValue and stays far
                        // above zero after any number of decrements.
                        slideFrom--;
                        if (path.Count == 0) Arrive();
                        break;
                    }
                    // turn smoothly toward the waypoint
                    Quaternion look = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(d, Vector3.up), 1f - Mathf.Exp(-Time.deltaTime * 12f));
                    if (sliding)
                    {
                        // glide without the controller on the last stretch
                        if (cc.enabled) cc.enabled = false;
                        var next = transform.position + d / dist * stepSpeed * Time.deltaTime;
                        // refuse rather than glide him through something in the way
                        if (!SweepClear(transform.position, next))
                        {
                            CantReach();
                            break;
                        }
                        next.y = Mathf.MoveTowards(transform.position.y, target.y, Time.deltaTime * 2f);
                        transform.SetPositionAndRotation(next, look);
                    }
                    else
                    {
                        velocity.y = cc.isGrounded ? -2f : velocity.y + gravity * Time.deltaTime;
                        cc.Move((d / dist * stepSpeed + Vector3.up * velocity.y) * Time.deltaTime);
                        transform.rotation = look;
                        // no real motion for a while: glide the rest if the end is close and in
                        // clear sight, otherwise give up
                        var moved = transform.position - progressPos;
                        // Moving more than 0.1 m (0.01 squared) counts as progress. A stall longer
                        // than 0.8 s triggers the check below.
                        if (moved.sqrMagnitude > 0.01f)
                        {
                            progressPos = transform.position;
                            progressAt = Time.time;
                        }
                        else if (Time.time - progressAt > 0.8f)
                        {
                            var looseEnd = path[path.Count - 1];
                            if (Vector3.Distance(Flat(transform.position), Flat(looseEnd)) < 0.9f
                                && LocalPath.LineClear(transform.position + Vector3.up, looseEnd + Vector3.up))
                            {
                                slideFrom = 0;   // close to the end with a clear line: glide the rest of the way
                            }
                            else
                            {
                                // stuck well short of the end: refuse visibly
                                CantReach();
                                break;
                            }
                        }
                    }
                    // The speed reported during the approach is the commanded step speed, not the
                    // measured one.
                    Speed = stepSpeed;
                    if (animator) { animator.SetInteger(ActionId, 0); animator.SetFloat(SpeedId, Speed, 0.08f, Time.deltaTime); }
                    break;
                }
                case PerformPhase.SitDown:
                {
                    float t = Time.time - phaseStart;
                    transform.rotation = Quaternion.Slerp(transform.rotation, actRot, 1f - Mathf.Exp(-Time.deltaTime * 9f));
                    if (animator) animator.SetFloat(SpeedId, 0f, 0.1f, Time.deltaTime);
                    if (t < 0.3f) break;   // brief turn to face the anchor first, either way
                    if (!HasClip(9))
                    {
                        // no sit-down clip: lean and settle into the seat
                        action = pendingAction;
                        if (animator) animator.SetInteger(ActionId, action);
                        float k = Mathf.SmoothStep(0, 1, (t - 0.3f) / 0.55f);
                        // He slides from where he stood onto the seat between 0.3 s and 0.85 s
                        // into the phase.
                        transform.position = Vector3.Lerp(sitFrom, anchor.position, k);
                        if (k >= 1f) BeginAct();
                        break;
                    }
                    if (action != 9)
                    {
                        // do not play the clip through something in the way
                        if (!SweepClear(transform.position, anchor.position)) { CantReach(); break; }
                        action = 9;
                        animator.SetInteger(ActionId, 9);
                        clipStart = Time.time;
                    }
                    // wait for the clip to finish, with a time-out in case its state is never reported
                    var info = animator.GetCurrentAnimatorStateInfo(0);
                    // The sit clip counts as done at 97 % of the SitDown state, or after 4 s in
                    // any case.
                    if (!((info.IsName("SitDown") && info.normalizedTime >= 0.97f) || Time.time - clipStart > 4f)) break;
                    LogHips("sitdown-end");
                    SnapRootUnderHips();
                    action = pendingAction;
                    animator.SetInteger(ActionId, action);
                    sitFrom = transform.position;
                    pphase = PerformPhase.Act;
                    BeginAct();
                    settleUntil = Time.time + 0.25f;   // ease onto the anchor instead of hard-snapping
                    break;
                }
                case PerformPhase.Act:
                {
                    // He eases toward the anchor until settleUntil, then snaps exactly onto it
                    // once. Setting settleUntil to 0 stops this branch repeating.
                    if (Time.time < settleUntil) transform.position = Vector3.Lerp(transform.position, anchor.position, 1 - Mathf.Exp(-Time.deltaTime * 20f));
                    else if (settleUntil > 0) { transform.position = anchor.position; settleUntil = 0; LogHips("seated"); }
                    transform.rotation = Quaternion.Slerp(transform.rotation, actRot, 1f - Mathf.Exp(-Time.deltaTime * 10f));
                    bool drinking = action == 2 && held;
                    // The drink clock restarts from zero whenever he is not drinking.
                    drinkTime = drinking ? drinkTime + Time.deltaTime : 0f;
                    // While drinking, the animator gets pose 0 so the IK drives the arm.
                    if (animator) { animator.SetInteger(ActionId, drinking ? 0 : action); animator.SetFloat(SpeedId, 0f, 0.1f, Time.deltaTime); }
                    // The callback runs before the leave starts, and performDone is cleared first
                    // so it fires at most once. If the callback starts a Perform with another
                    // anchor, that one is kept and no leave begins here.
                    if (performOpenEnded ? (wantsToMove && Time.time > performStart + 0.6f) : Time.time > performEnd) { if (held) { Destroy(held); held = null; } drinkWeight = 0; var done = performDone; performDone = null; var anchorSeen = anchor; done?.Invoke(); if (anchor != anchorSeen) break; BeginLeave(); }
                    break;
                }
                default:
                {
                    if (standing)
                    {
                        // wait for the stand-up clip to finish before walking away
                        var info = animator.GetCurrentAnimatorStateInfo(0);
                        // The stand clip counts as done at 95 % of the StandUp state, or after 4
                        // s.
                        if (!((info.IsName("StandUp") && info.normalizedTime >= 0.95f) || Time.time - clipStart > 4f)) break;
                        LogHips("standup-end");
                        SnapRootUnderHips();
                        animator.SetInteger(ActionId, 0);
                        standing = false;
                        phaseStart = Time.time;   // restart the walk's own timing from here, not from when standing began
                        performFromPos = transform.position;
                    }
                    // The leave step takes 0.4 s.
                    float k = Mathf.SmoothStep(0, 1, (Time.time - phaseStart) / 0.4f);
                    transform.position = Vector3.Lerp(performFromPos, leaveTo, k);
                    if (animator) { animator.SetInteger(ActionId, 0); animator.SetFloat(SpeedId, k < 1 ? 1.2f : 0f, 0.1f, Time.deltaTime); }
                    // Clearing anchor ends Busy, so the next Update returns to normal control with
                    // the controller on.
                    if (k >= 1f)
                    {
                        anchor = null;
                        action = 0;
                        Speed = 0;
                        cc.enabled = true;
                        lastGrounded = Time.time;
                        velocity = Vector3.zero;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Id 9 checks for the sit-down clip; any other id checks for the stand-up clip.
        /// </summary>
        bool HasClip(int id)
            => animator && animator.runtimeAnimatorController &&
               System.Array.Exists(animator.runtimeAnimatorController.animationClips, c => c.name == (id == 9 ? "Stand To Sit" : "Sit To Stand"));

        /// Moves the root under the hips after a sit/stand clip, keeping its height.
        void SnapRootUnderHips()
        {
            var hips = animator ? animator.GetBoneTransform(HumanBodyBones.Hips) : null;
            if (hips) transform.position = new Vector3(hips.position.x, transform.position.y, hips.position.z);
        }

        /// Where his hips actually are vs. where they ought to be, headless diagnostic for the sit/stand offset.
        void LogHips(string tag)
        {
            var hips = animator ? animator.GetBoneTransform(HumanBodyBones.Hips) : null;
            if (hips) Debug.Log($"[Sit] {tag}: hips local {transform.InverseTransformPoint(hips.position)} root {transform.position} anchor {(anchor ? anchor.position : Vector3.zero)} entry {entry}");
        }

        void Arrive()
        {
            Speed = 0;
            // actRot is the anchor's facing, flattened to the horizontal.
            actRot = Quaternion.LookRotation(Vector3.ProjectOnPlane(anchor.forward, Vector3.up), Vector3.up);
            if (cc.enabled) cc.enabled = false;   // seated/ledged poses should not be fighting the character controller
            if (backIn)
            {
                // sit down first; see the SitDown phase
                pphase = PerformPhase.SitDown;
                phaseStart = Time.time;
                sitFrom = transform.position;
            }
            else BeginAct();
        }

        void BeginAct()
        {
            pphase = PerformPhase.Act;
            phaseStart = Time.time;
            performStart = Time.time;
            performEnd = Time.time + performDuration;
            action = pendingAction;
            Speed = 0;
            AttachHandProp(pendingProp, pendingPropHeight);
            pendingProp = null;
        }

        void BeginLeave()
        {
            if (held) { Destroy(held); held = null; }
            pendingProp = null;
            if (performDone != null) { var done = performDone; performDone = null; done(); }
            // This must be read before action is reset below.
            bool wasSeated = pphase == PerformPhase.Act && IsSeated(action);
            action = 0;
            pphase = PerformPhase.Leave;
            phaseStart = Time.time;
            performFromPos = transform.position;
            Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
            Vector3 ahead = transform.position + forward * 0.65f;
            ahead.y = FloorAt(ahead, 0.45f, transform.position.y);
            Vector3 behind = transform.position;
            behind.y = FloorAt(behind, 0.45f, behind.y);
            // The stand-up clip plays only after a backed-in seated pose, and only if the clip
            // exists.
            if (backIn && wasSeated && HasClip(10))
            {
                // stand up for real (humanoid clip) first, then the leave step walks him away
                standing = true;
                clipStart = Time.time;
                action = 10;
                if (animator) animator.SetInteger(ActionId, 10);
            }
            Vector3 start = transform.position;
            // A leave spot must fit a capsule and be reachable by a clear sweep from where he
            // stands now.
            bool Ok(Vector3 p) => Free(p) && SweepClear(start, p);
            if (backIn && Ok(entry)) leaveTo = entry;
            else leaveTo = Ok(behind) ? behind : (Ok(ahead) ? ahead : (Ok(approachFrom) ? approachFrom : behind));
            if (cc.enabled) cc.enabled = false;
        }

        /// Hard-set his feet spot and facing with no walking, meant for screenshot/test
        /// arrangement of a particular pose at a particular spot, not normal gameplay.
        public void Warp(Vector3 feet, float yaw)
        {
            if (held) { Destroy(held); held = null; }
            anchor = null;
            action = 0;
            performDone = null;
            path.Clear();
            Speed = 0;
            velocity = Vector3.zero;
            cc.enabled = false;
            // The controller is off during the move so the new spot sticks. The 2 cm lift keeps
            // the feet clear of the floor.
            transform.SetPositionAndRotation(feet + Vector3.up * 0.02f, Quaternion.Euler(0, yaw, 0));
            cc.enabled = true;
            lastGrounded = Time.time;
            if (animator) { animator.SetInteger(ActionId, 0); animator.SetFloat(SpeedId, 0); }
        }

        void AttachHandProp(GameObject handProp, float handPropHeight)
        {
            drinkWeight = 0;
            drinkTime = 0;
            cupCorrection = Vector3.zero;   // fresh prop, fresh grip, no leftover offset from a previous one's motion
            if (!handProp || !animator || !animator.isHuman) return;
            var hand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
            held = PropSet.Place(handProp, hand, Vector3.zero, 0, handPropHeight, false);
            held.SetActive(true);
            // place it just past the fingers, rim up
            var fingers = animator.GetBoneTransform(HumanBodyBones.LeftMiddleProximal);
            Vector3 up = fingers ? fingers.position - hand.position : hand.up * 0.08f;
            // The prop is set 1.15 times the hand-to-finger distance out from the hand, and 3.5 cm
            // lower.
            held.transform.position = hand.position + up * 1.15f - Vector3.up * 0.035f;  // low enough to meet the mouth rather than floating beside the ear
            // The tiny forward term keeps the direction from becoming zero when the hand points
            // straight up or down.
            held.transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(hand.forward, Vector3.up).normalized + Vector3.forward * 0.001f, Vector3.up);
            held.AddComponent<KeepUpright>();   // keeps it level through hops and turns
        }

        public void SetPerformAction(int id)
        {
            // Ignored unless a pose is running.
            if (Busy) action = id;
        }

        public void StartAction(int id)
        {
            action = id;
            oneShotReset = id == 7 ? Time.time + 0.5f : -1f;   // pose 7 is a short one-shot, the others are held
        }

        void AnimateLimbs()
        {
            bool airborne = !Grounded;
            // The swing phase advances at 7 rad/s, or 11 rad/s above 4 m/s.
            phase += Time.deltaTime * (Speed > 4f ? 11f : 7f);
            // The swing grows to full at 3 m/s: 28°, or 45° above 4 m/s. In the air the limbs hold
            // a fixed -25°.
            float swing = airborne ? 0f : Mathf.Sin(phase) * Mathf.Clamp01(Speed / 3f) * (Speed > 4f ? 45f : 28f);
            if (leftLimbs != null)
                foreach (var l in leftLimbs)
                    if (l) l.localRotation = Quaternion.Euler(airborne ? -25f : swing, 0, 0);
            if (rightLimbs != null)
                foreach (var l in rightLimbs)
                    if (l) l.localRotation = Quaternion.Euler(airborne ? -25f : -swing, 0, 0);
        }

        enum PerformPhase { Approach, SitDown, Act, Leave }

        const int LandLayer = PropSet.BlockerLayer;
        /// <summary>
        /// This excludes Unity's Ignore Raycast layer 2 and the land layer. The floor probes and
        /// sweeps here ignore land-layer blockers, while vault and Free checks use the default
        /// layers.
        /// </summary>
        const int WorldMask = ~((1 << 2) | (1 << LandLayer));

        readonly System.Collections.Generic.List<Vector3> path = new System.Collections.Generic.List<Vector3>();
        Quaternion actRot;
        Vector3 sitFrom;
        float clipStart, settleUntil;
        bool standing;
        PerformPhase pphase;
        float phaseStart;
        float performDuration;
        Vector3 lastFreeSpot;
        float pendingPropHeight;
        int pendingAction;
        GameObject pendingProp;
        Vector3 approachFrom;
        Vector3 leaveTo;
    }
}
