/*
 * Declares an interface with no members, so implementing it requires no methods or properties.
 */
namespace VALTERO.NodeBasedLevelEditing
{
    public interface IOffsetsWidthCalculator
    {
    }
}
