// Stand-in for UnityEngine.BoneWeight (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // Skinning weights of one vertex: up to four bones and their weights. The project only copies them.
    [Serializable]
    public struct BoneWeight {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }
}
