using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// A path evaluated by a global parameter t in [0,1], in the spline's own (local) space.
    /// </summary>
    public interface ISpline
    {
        Vector3 GetLocalPoint(float t);
        Vector3 GetLocalVelocity(float t);
        Vector3 GetLocalRight(float t);
        Vector3 GetLocalUp(float t);
    }
}
