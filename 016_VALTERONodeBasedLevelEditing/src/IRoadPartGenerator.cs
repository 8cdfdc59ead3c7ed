using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// The component generating one part of a road segment; RoadCreator adds it to the part's
    /// object (choosing it by RoadPartGeneratorForAttribute), configures and builds it.
    /// </summary>
    public interface IRoadPartGenerator
    {
        RoadDefinitionPart RepresentedPart { get; }

        /// <summary>
        /// The outer edge of this part, for the part stacked on it, in targetLocalSpace.
        /// </summary>
        IExtrusionEvaluator CreateExtrusionEvaluatorForPart(Transform targetLocalSpace, RoadDefinitionPart.Side whichSide);

        /// <summary>
        /// Whether this generator can represent the part, e.g. after the definition changed.
        /// </summary>
        bool IsCompatibleWith(RoadDefinitionPart part);

        void Configure(RoadCreator roadCreator, int segmentIndex, RoadDefinitionPart part);

        void Build(bool immediate);
    }
}
