// Stand-in for UnityEngine's Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimationClip, Avatar, AvatarBuilder, the human description types and UnityEngine.Animations'
// Axis (the Unity engine cannot be had here): an Animator keeps its parameters (by name hash),
// layer weights, speed and the state last played per layer, and gives them back; no animation is
// evaluated and no pose changes.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Animations {
    [Flags]
    public enum Axis {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4
    }
}

namespace UnityEngine {
    public enum AnimatorUpdateMode {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public enum WrapMode {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }

    public struct AnimatorStateInfo {
        internal int m_FullPath;
        internal int m_ShortName;
        internal float m_NormalizedTime;
        internal float m_Speed;
        internal float m_SpeedMultiplier;

        /// <summary>True when the name (with or without its layer prefix) is the state's.</summary>
        public bool IsName(string name) {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_ShortName;
        }

        /// <summary>The controller's state tags are not known here, so no tag matches.</summary>
        public bool IsTag(string tag) {
            return false;
        }

        public int fullPathHash { get { return m_FullPath; } }
        public int nameHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_ShortName; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        /// <summary>No clip is known for a state here, so its length is 0.</summary>
        public float length { get { return 0f; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return m_SpeedMultiplier; } }
        public int tagHash { get { return 0; } }
        public bool loop { get { return false; } }
    }

    public class AnimationClip : Object {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping { get; set; }
        public Bounds localBounds { get; set; }
        public bool empty { get { return length <= 0f; } }
    }

    public class RuntimeAnimatorController : Object {
        private AnimationClip[] m_Clips = new AnimationClip[0];

        public AnimationClip[] animationClips {
            get { return (AnimationClip[])m_Clips.Clone(); }
            internal set { m_Clips = value ?? new AnimationClip[0]; }
        }
    }

    public class Animator : Behaviour {
        private sealed class LayerState {
            public float weight;
            public AnimatorStateInfo current;
            public bool hasState;
        }

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        private readonly List<string> m_LayerNames = new List<string> { "Base Layer" };

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }
        public bool isInitialized { get { return runtimeAnimatorController != null && isActiveAndEnabled; } }

        /// <summary>
        /// The id of a parameter, state or layer name: the CRC-32 of its UTF-8 bytes, the same for
        /// the same name in every run.
        /// </summary>
        public static int StringToHash(string name) {
            if (name == null) {
                return 0;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name)) {
                crc ^= b;
                for (int k = 0; k < 8; k++) {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        // ---------------------------------------------------------------- parameters

        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }

        /// <summary>Without simulated damping the value is set at once.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) {
            float value;
            return m_Floats.TryGetValue(id, out value) ? value : 0f;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) {
            bool value;
            if (m_Bools.TryGetValue(id, out value)) {
                return value;
            }
            return m_Triggers.Contains(id);
        }

        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) {
            int value;
            return m_Ints.TryGetValue(id, out value) ? value : 0;
        }

        /// <summary>A trigger stays set until reset (no transition consumes it here).</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }

        // ---------------------------------------------------------------- layers and states

        private LayerState Layer(int layerIndex) {
            if (layerIndex < 0) {
                layerIndex = 0;
            }
            LayerState layer;
            if (!m_Layers.TryGetValue(layerIndex, out layer)) {
                layer = new LayerState();
                layer.weight = layerIndex == 0 ? 1f : 0f;
                m_Layers[layerIndex] = layer;
            }
            return layer;
        }

        /// <summary>
        /// The controller's layers are not known here: like parameters, layers exist as they are
        /// named (the base layer is 0, others get the next index on first lookup).
        /// </summary>
        public int layerCount {
            get {
                int count = m_LayerNames.Count;
                foreach (int index in m_Layers.Keys) {
                    count = Math.Max(count, index + 1);
                }
                return count;
            }
        }

        public int GetLayerIndex(string layerName) {
            if (layerName == null) {
                return -1;
            }
            int index = m_LayerNames.IndexOf(layerName);
            if (index < 0) {
                m_LayerNames.Add(layerName);
                index = m_LayerNames.Count - 1;
            }
            return index;
        }

        public string GetLayerName(int layerIndex) {
            return layerIndex >= 0 && layerIndex < m_LayerNames.Count ? m_LayerNames[layerIndex] : null;
        }

        public float GetLayerWeight(int layerIndex) {
            return Layer(layerIndex).weight;
        }

        public void SetLayerWeight(int layerIndex, float weight) {
            if (layerIndex < 0) {
                Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
                return;
            }
            Layer(layerIndex).weight = weight;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            return Layer(layerIndex).current;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) {
            return new AnimatorStateInfo();
        }

        public bool IsInTransition(int layerIndex) {
            return false;
        }

        public bool HasState(int layerIndex, int stateID) {
            LayerState layer = Layer(layerIndex);
            return layer.hasState && (layer.current.m_FullPath == stateID || layer.current.m_ShortName == stateID);
        }

        private void EnterState(string stateName, int stateHash, int layer, float normalizedTime) {
            LayerState state = Layer(layer);
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (stateName != null) {
                int dot = stateName.LastIndexOf('.');
                string shortName = dot >= 0 ? stateName.Substring(dot + 1) : stateName;
                string layerName = GetLayerName(layer < 0 ? 0 : layer) ?? "Base Layer";
                info.m_ShortName = StringToHash(shortName);
                info.m_FullPath = dot >= 0 ? StringToHash(stateName) : StringToHash(layerName + "." + shortName);
            } else {
                info.m_ShortName = stateHash;
                info.m_FullPath = stateHash;
            }
            info.m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            info.m_Speed = 1f;
            info.m_SpeedMultiplier = 1f;
            state.current = info;
            state.hasState = true;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { EnterState(stateName, 0, layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { EnterState(null, stateNameHash, layer, normalizedTime); }


        /// <summary>Without transitions being simulated, a cross-fade arrives at once.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { CrossFade(stateName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { EnterState(stateName, 0, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration) { CrossFade(stateHashName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer) { CrossFade(stateHashName, normalizedTransitionDuration, layer, float.NegativeInfinity); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { EnterState(null, stateHashName, layer, normalizedTimeOffset); }
        /// <summary>
        /// Would evaluate the controller by deltaTime; no animation is evaluated here and, without
        /// clip lengths, the states' normalised time stays where Play put it.
        /// </summary>
        public void Update(float deltaTime) {
        }

        /// <summary>Back to the controller's defaults: parameters, states and layer weights are forgotten.</summary>
        public void Rebind() {
            m_Floats.Clear();
            m_Ints.Clear();
            m_Bools.Clear();
            m_Triggers.Clear();
            m_Layers.Clear();
        }

    }

    public struct HumanLimit {
        public bool useDefaultValues { get; set; }
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
        public Vector3 center { get; set; }
        public float axisLength { get; set; }
    }

    public struct HumanBone {
        public HumanLimit limit;
        public string boneName { get; set; }
        public string humanName { get; set; }
    }

    public struct SkeletonBone {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    public struct HumanDescription {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist { get; set; }
        public float lowerArmTwist { get; set; }
        public float upperLegTwist { get; set; }
        public float lowerLegTwist { get; set; }
        public float armStretch { get; set; }
        public float legStretch { get; set; }
        public float feetSpacing { get; set; }
        public bool hasTranslationDoF { get; set; }
    }

    public class Avatar : Object {
        private HumanDescription m_Description;
        private bool m_IsValid;
        private bool m_IsHuman;

        internal Avatar(HumanDescription description, bool isValid, bool isHuman) {
            m_Description = description;
            m_IsValid = isValid;
            m_IsHuman = isHuman;
        }

        public bool isValid { get { return m_IsValid; } }
        public bool isHuman { get { return m_IsHuman; } }

        public HumanDescription humanDescription { get { return m_Description; } }

        internal static Transform FindInHierarchy(Transform root, string name) {
            if (root.name == name) {
                return root;
            }
            for (int i = 0; i < root.childCount; i++) {
                Transform found = FindInHierarchy(root.GetChild(i), name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }

    public static class AvatarBuilder {
        /// <summary>
        /// An avatar for the hierarchy under root: valid when every bone the description names is
        /// found in that hierarchy, human when it is valid and maps human bones.
        /// </summary>
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) {
            if (go == null) {
                throw new ArgumentNullException("go");
            }
            HumanDescription copy = humanDescription;
            copy.human = humanDescription.human == null ? new HumanBone[0] : (HumanBone[])humanDescription.human.Clone();
            copy.skeleton = humanDescription.skeleton == null ? new SkeletonBone[0] : (SkeletonBone[])humanDescription.skeleton.Clone();
            bool valid = true;
            foreach (HumanBone bone in copy.human) {
                if (string.IsNullOrEmpty(bone.boneName) || Avatar.FindInHierarchy(go.transform, bone.boneName) == null) {
                    Debug.LogWarning("AvatarBuilder: transform '" + bone.boneName + "' for human bone '" + bone.humanName + "' not found in the hierarchy of '" + go.name + "'.");
                    valid = false;
                }
            }
            Avatar avatar = new Avatar(copy, valid, valid && copy.human.Length > 0);
            avatar.name = go.name;
            return avatar;
        }

        public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName) {
            if (go == null) {
                throw new ArgumentNullException("go");
            }
            HumanDescription empty = new HumanDescription();
            empty.human = new HumanBone[0];
            empty.skeleton = new SkeletonBone[0];
            Avatar avatar = new Avatar(empty, true, false);
            avatar.name = go.name;
            return avatar;
        }
    }
}
