using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The cross-section of a road segment: its parts, in order from the spline outwards.
    /// </summary>
    public class RoadDefinitionData : ScriptableObject
    {
        public List<RoadDefinitionPart> Parts = new List<RoadDefinitionPart>();

        /// <summary>
        /// The part with that UniqueId, or null.
        /// </summary>
        public RoadDefinitionPart GetPartFromId(int uniqueId)
        {
            return Parts.Find(x => x.UniqueId == uniqueId);
        }
    }
}
