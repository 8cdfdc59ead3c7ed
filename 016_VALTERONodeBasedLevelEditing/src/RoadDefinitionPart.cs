using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// One element of a road's cross-section definition (a lane, a terrain strip, a connector, a
    /// marking). Parts are assets shared by the definition and the objects generated for them, so
    /// a generated part refers to the very instance listed in the definition.
    /// </summary>
    public abstract class RoadDefinitionPart : ScriptableObject
    {
        /// <summary>
        /// Which side of the spline a part is attached to, looking along the spline.
        /// </summary>
        public enum Side
        {
            Left,
            Right,
        }

        /// <summary>
        /// Identifies the part within its definition; the generated object of a part is found by
        /// this id (RoadCreator.GetPartInSegment), also across segments sharing the definition.
        /// </summary>
        public int UniqueId;
    }
}
