// Stand-in for UnityEngine's Animator, AnimatorStateInfo, RuntimeAnimatorController, Avatar,
// AvatarBuilder, the human description types and UnityEngine.Animations' Axis (the Unity engine
// cannot be had here): an Animator keeps its parameters (by name hash) and the state last played
// per layer, and gives them back; no animation is evaluated and no pose changes.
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
    public struct AnimatorStateInfo {
        internal int m_FullPath;
        internal int m_ShortName;

        /// <summary>True when the name (with or without its layer prefix) is the state's.</summary>
        public bool IsName(string name) {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_ShortName;
        }
    }

    public class RuntimeAnimatorController : Object {
    }

    public class Animator : Behaviour {
        private sealed class LayerState {
            public AnimatorStateInfo current;
        }

        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();
        private readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
        private readonly List<string> m_LayerNames = new List<string> { "Base Layer" };

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }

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

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        /// <summary>
        /// A parameter never set gives 0 silently here (the same holds for GetInteger and GetBool),
        /// whereas Unity logs a warning that the parameter does not exist.
        /// </summary>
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
                m_Layers[layerIndex] = layer;
            }
            return layer;
        }

        /// <summary>
        /// A name that is not among the layers is added here as a new layer and its new index
        /// returned, whereas Unity returns -1 for a layer its controller does not have.
        /// </summary>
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

        /// <summary>
        /// For a valid index the weight is ignored here and nothing stores or reads it, whereas
        /// Unity applies the weight to that layer.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) {
            if (layerIndex < 0) {
                Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
                return;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            return Layer(layerIndex).current;
        }

        private void EnterState(string stateName, int stateHash, int layer) {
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
            state.current = info;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        /// <summary>
        /// Any state name is recorded here and normalizedTime is ignored, whereas Unity warns when
        /// the controller has no such state and starts the state at normalizedTime.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { EnterState(stateName, 0, layer); }

        /// <summary>
        /// Would evaluate the controller by deltaTime; no animation is evaluated here.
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

        internal Avatar(HumanDescription description) {
            m_Description = description;
        }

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
        /// An avatar for the hierarchy under root; a human bone whose transform is not in that
        /// hierarchy is warned of, as the engine does.
        /// </summary>
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription) {
            if (go == null) {
                throw new ArgumentNullException("go");
            }
            HumanDescription copy = humanDescription;
            copy.human = humanDescription.human == null ? new HumanBone[0] : (HumanBone[])humanDescription.human.Clone();
            copy.skeleton = humanDescription.skeleton == null ? new SkeletonBone[0] : (SkeletonBone[])humanDescription.skeleton.Clone();
            foreach (HumanBone bone in copy.human) {
                if (string.IsNullOrEmpty(bone.boneName) || Avatar.FindInHierarchy(go.transform, bone.boneName) == null) {
                    Debug.LogWarning("AvatarBuilder: transform '" + bone.boneName + "' for human bone '" + bone.humanName + "' not found in the hierarchy of '" + go.name + "'.");
                }
            }
            Avatar avatar = new Avatar(copy);
            avatar.name = go.name;
            return avatar;
        }
    }
}
