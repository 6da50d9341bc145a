// Stand-in for the Unity engine's animation: Animator without avatar or states, clips, controllers and curves as inert stores.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftFoot, RightFoot, Spine, Chest, UpperChest, Neck, Head,
        LeftLowerArm, RightUpperArm, RightLowerArm, LeftHand, RightHand
    }

    public class AnimationClip : Object
    {
        public Vector3 averageSpeed => new Vector3(0f, 0f, 0f);
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips => new AnimationClip[0];
    }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    public struct AnimatorStateInfo
    {
        readonly int hash;
        internal AnimatorStateInfo(int hash) { this.hash = hash; }
        public bool IsName(string name) => hash != 0 && Animator.StringToHash(name) == hash;
    }

    // No avatar and no controller states: no bones, not humanoid, only the last cross-faded state is remembered.
    public class Animator : Behaviour
    {
        // Replaced, never changed in place, so a copied Animator (Instantiate) keeps its own values.
        Dictionary<string, object> values = new Dictionary<string, object>();
        Dictionary<int, int> state = new Dictionary<int, int>();
        void Put(string name, object v) { values = new Dictionary<string, object>(values) { [name] = v }; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool isHuman => false;
        public float humanScale => 1f;
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;
        public AnimatorControllerParameter[] parameters => new AnimatorControllerParameter[0];
        public static int StringToHash(string name)
        {
            unchecked { uint h = 2166136261; foreach (char c in name ?? "") { h ^= c; h *= 16777619; } return (int)h; }
        }
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;
        public bool HasState(int layerIndex, int stateID) => false;
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state.TryGetValue(layerIndex, out int h) ? h : 0);
        /// <summary>
        /// The state switches at once here, with IsInTransition always false, while Unity
        /// cross-fades to the new state over fixedTransitionDuration.
        /// </summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer) { state = new Dictionary<int, int>(state) { [layer < 0 ? 0 : layer] = stateHashName }; }
        public void SetBool(string name, bool value) { Put(name, value); }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { Put(name, value); }
        public void SetTrigger(string name) { Put(name, true); }
        /// <summary>
        /// Update does nothing here, whereas Unity's Animator.Update advances the animator by
        /// deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
