// Stand-in for UnityEngine.BoneWeight (the Unity engine cannot be had here): the members this project calls.
using System;

namespace UnityEngine {
    // Skinning weights of one vertex: up to four bones and their weights. The project only copies them.
    [Serializable]
    public struct BoneWeight {
    }
}
