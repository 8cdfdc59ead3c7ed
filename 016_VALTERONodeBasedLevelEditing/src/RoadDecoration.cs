using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Something placed along a road's spline, such as assets repeated along a segment.
    /// </summary>
    public abstract class RoadDecoration : MonoBehaviour
    {
        public abstract uint CalculateVertexCountOfResultMesh();
    }
}
