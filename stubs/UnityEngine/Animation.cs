// Stand-in for Unity's engine (UnityEngine), written for this project from its callers: holds values, does the listed real work, draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, Spine, Chest, UpperChest, Head, LeftHand, LeftMiddleProximal }
    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public enum AvatarIKHint { LeftElbow }

    public struct AnimatorStateInfo
    {
        /// No states play here.
        public bool IsName(string name) => false;
        public float normalizedTime => 0f;
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Always empty here, unlike Unity, which lists the clips the controller uses.
        /// </summary>
        public AnimationClip[] animationClips => Array.Empty<AnimationClip>();
    }

    public class AnimationClip : Object { }

    /// Keeps its parameters and IK goals; no rig ships, so it is never human and has no bones.
    public class Animator : Behaviour
    {
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, int> ints = new Dictionary<int, int>();
        Vector3[] ikPos = new Vector3[4];
        Quaternion[] ikRot = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool isHuman => false;
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;

        internal override void EngineAttach()
        {
            floats = new Dictionary<int, float>(floats);
            bools = new Dictionary<int, bool>(bools);
            ints = new Dictionary<int, int>(ints);
            ikPos = (Vector3[])ikPos.Clone();
            ikRot = (Quaternion[])ikRot.Clone();
        }

        /// A stable hash of the name (FNV-1a).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) { h ^= c; h *= 16777619; }
            return (int)h;
        }

        public void SetFloat(int id, float value) => floats[id] = value;
        /// Moves toward the value, closing most of the gap in dampTime.
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            floats.TryGetValue(id, out float cur);
            floats[id] = dampTime <= 0f ? value : cur + (value - cur) * (1f - Mathf.Exp(-deltaTime / dampTime));
        }
        public void SetBool(int id, bool value) => bools[id] = value;
        public void SetInteger(int id, int value) => ints[id] = value;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;

        public Vector3 GetIKPosition(AvatarIKGoal goal) => ikPos[(int)goal];
        public Quaternion GetIKRotation(AvatarIKGoal goal) => ikRot[(int)goal];
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => ikPos[(int)goal] = goalPosition;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => ikRot[(int)goal] = goalRotation;
        /// <summary>
        /// These weight, hint, look-at and bone calls do nothing here, while in Unity they set how
        /// strongly IK, look-at and bone overrides act on a humanoid rig.
        /// </summary>
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation) { }
    }
}
