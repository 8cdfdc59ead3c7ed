/*
 * Holds references to the splines attached by their begin and end here.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    [ExecuteInEditMode]
    public class RoadAttachmentPoint : MonoBehaviour
    {
        public BSpline AttachedToBeginSpline;
        public BSpline AttachedToEndSpline;
    }
}
