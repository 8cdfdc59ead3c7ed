namespace VALTERO.NodeBasedLevelEditing
{
    public interface IApproximateTForDistance
    {
        /// <summary>
        /// The spline parameter that lies distanceAhead past splineT.
        /// </summary>
        float ApproximateTForDistance(float splineT, float distanceAhead);
    }
}
