namespace VALTERO.NodeBasedLevelEditing
{
    public interface IRadiusCalculator
    {
        void ComputeCurveRadii(ISpline spline, float fromT, float toT, out float minRadius, out float maxRadius);
    }
}
