// Stand-in for UnityEngine.LayerMask (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // A bit set of layers (bit n is layer n). Only Unity's built-in layer names are known here:
    // the game's own layer names live in its project settings, which are not part of this build.
    [Serializable]
    public struct LayerMask {
        private int m_Mask;

        public int value {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator LayerMask(int intVal) {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        // Mask with the bits of the named layers; unknown names add nothing.
        public static int GetMask(params string[] layerNames) {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames) {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }

        private static int NameToLayer(string layerName) {
            switch (layerName) {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }
}
