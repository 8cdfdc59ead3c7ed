using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// A row of points along a segment from which something is extruded sideways, e.g. the outer
    /// edge of a lane.
    /// </summary>
    public interface IExtrusionEvaluator
    {
        uint PointCount { get; }

        /// <summary>
        /// The space the positions and directions are given in.
        /// </summary>
        Matrix4x4 LocalToWorld { get; }

        /// <summary>
        /// The point's position and the direction to extrude in: outwards the horizontal one,
        /// otherwise the spline's sideways direction, both pointing away from the spline.
        /// </summary>
        void Evaluate(uint pointIndex, bool outwards, out Vector3 position, out Vector3 direction);
    }
}
