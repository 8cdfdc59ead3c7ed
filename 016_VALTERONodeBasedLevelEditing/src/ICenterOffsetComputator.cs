namespace VALTERO.NodeBasedLevelEditing
{
    /// <summary>
    /// Sideways offset of a path from the spline centre at parameter t.
    /// </summary>
    public interface ICenterOffsetComputator
    {
        float ComputeOffset(float t);
    }

    /// <summary>
    /// Offset of a path from the spline at parameter t, in the spline's frame.
    /// </summary>
    public interface ITransformedOffsetComputator
    {
        UnityEngine.Vector3 ComputeOffset(float t);
    }
}
