namespace VALTERO.NodeBasedLevelEditing
{
    public interface IOffsetsWidthCalculator
    {
        void CalculateWidthAndOffset(float localSegmentPosition, ref float width);
    }
}
