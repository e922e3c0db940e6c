// Stand-in for UnityEngine's animation (engine): an Animator that holds one current state (no blending), advances
// its time each frame and sends its clip's animation events to the components of its GameObject by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15,
        RightLowerArm = 16, LeftHand = 17, RightHand = 18, UpperChest = 54,
    }

    public partial class Animator : Behaviour
    {
        internal Transform[] m_bones = new Transform[55];
        internal int m_stateHash;
        internal AnimationClip m_clip;
        internal float m_stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        // Settable here so the host can give a body a humanoid rig (with SetBoneTransform).
        public bool isHuman { get; set; }
        public float speed { get; set; } = 1f;

        // Stand-in only: maps a humanoid bone to a transform of the host's body.
        public void SetBoneTransform(HumanBodyBones humanBoneId, Transform bone) => m_bones[(int)humanBoneId] = bone;
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => isHuman ? m_bones[(int)humanBoneId] : null;

        public static int StringToHash(string name)
        {
            // CRC-32 of the UTF-8 bytes: deterministic across runs.
            uint crc = 0xFFFFFFFFu;
            foreach (byte value in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int hash = StringToHash(stateName);
            AnimationClip clip = FindClip(stateName);
            float time = float.IsNegativeInfinity(normalizedTime) ? (hash == m_stateHash ? m_stateTime : 0f) : normalizedTime * ClipLength(clip);
            Enter(hash, clip, time);
        }

        // The transition is instant here: the new state starts at once at fixedTimeOffset seconds.
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Enter(StringToHash(stateName), FindClip(stateName), fixedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_shortNameHash = m_stateHash,
            m_fullPathHash = m_clip != null ? StringToHash("Base Layer." + m_clip.name) : m_stateHash,
            m_normalizedTime = m_stateTime / ClipLength(m_clip),
        };
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;

        // Advances the current state by deltaTime x speed and sends the events passed on the way.
        public void Update(float deltaTime)
        {
            float previous = m_stateTime;
            m_stateTime += deltaTime * speed;
            AnimationClip clip = m_clip;
            if (clip == null || m_stateTime <= previous) return;
            int state = m_stateHash;
            foreach (AnimationEvent animationEvent in clip.m_events.ToArray())
            {
                if (animationEvent.time <= previous || animationEvent.time > m_stateTime) continue;
                SendEvent(clip, animationEvent);
                // An event that started another state ends this clip's events.
                if (m_stateHash != state || m_unityDestroyed) return;
            }
        }

        private void Enter(int hash, AnimationClip clip, float time)
        {
            m_stateHash = hash;
            m_clip = clip;
            m_stateTime = time;
        }

        private AnimationClip FindClip(string stateName)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (AnimationClip clip in runtimeAnimatorController.m_clips) if (clip != null && clip.name == stateName) return clip;
            return null;
        }

        private static float ClipLength(AnimationClip clip) => clip != null && clip.m_length > 0f ? clip.m_length : 1f;

        // As Unity does: the method named by the event on every script of this GameObject, with the event itself or its
        // string or int parameter when the method takes one.
        private void SendEvent(AnimationClip clip, AnimationEvent animationEvent)
        {
            bool received = false;
            foreach (Component component in m_unityGameObject.m_components.ToArray())
            {
                if (!(component is MonoBehaviour) || component.m_unityDestroyed) continue;
                MethodInfo method = FindReceiver(component.GetType(), animationEvent.functionName);
                if (method == null) continue;
                received = true;
                ParameterInfo[] parameters = method.GetParameters();
                object argument = null;
                if (parameters.Length == 1)
                {
                    Type type = parameters[0].ParameterType;
                    argument = type == typeof(string) ? animationEvent.stringParameter
                        : type == typeof(int) ? (object)animationEvent.intParameter
                        : animationEvent;
                }
                Engine.Invoke(method, component, parameters.Length == 1 ? new[] { argument } : null);
            }
            if (!received)
            {
                Console.WriteLine("[Error  : Unity Log] AnimationEvent '" + animationEvent.functionName + "' on animation '" + clip.name + "' has no receiver!");
            }
        }

        private static MethodInfo FindReceiver(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length <= 1) return method;
                }
            }
            return null;
        }
    }

    public partial struct AnimatorStateInfo
    {
        internal int m_shortNameHash, m_fullPathHash;
        internal float m_normalizedTime;
        public int shortNameHash => m_shortNameHash;
        public float normalizedTime => m_normalizedTime;
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_shortNameHash || hash == m_fullPathHash;
        }
    }

    public partial class AnimationClip : Object
    {
        internal float m_length;
        internal readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        public float length => m_length;
    }

    public partial class AnimationEvent
    {
        internal string functionName;
        internal float time;
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
    }

    public partial class RuntimeAnimatorController : Object
    {
        internal AnimationClip[] m_clips = new AnimationClip[0];
        public AnimationClip[] animationClips => m_clips;
    }

    // No avatar is ever valid here (the host gives bones through SetBoneTransform).
    public partial class Avatar : Object
    {
        public bool isValid => false;
        public HumanDescription humanDescription => default;
    }

    public partial struct HumanDescription
    {
        public SkeletonBone[] skeleton;
    }

    public partial struct SkeletonBone
    {
        public string name;
        public Quaternion rotation;
    }
}
