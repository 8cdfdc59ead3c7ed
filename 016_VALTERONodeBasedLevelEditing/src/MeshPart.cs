using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// One source part for spline meshes: a prefab whose meshes are bent along the spline, and
    /// its length along z.
    /// </summary>
    [System.Serializable]
    public struct MeshPart
    {
        public GameObject Prefab;
        public float Length;
    }

    /// <summary>
    /// The parts a layout refers to by index.
    /// </summary>
    public interface IMeshPartsProvider
    {
        int NumberOfParts { get; }
        MeshPart GetPart(int index);
    }
}
