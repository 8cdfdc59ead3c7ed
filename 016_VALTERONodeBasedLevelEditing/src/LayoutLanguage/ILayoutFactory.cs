using VALTERO.NodeBasedLevelEditing.Layout1D;

namespace VALTERO.NodeBasedLevelEditing.LayoutLanguage
{
/// <summary>
/// Builds the layout items the parser asks for.
/// </summary>
public interface ILayoutFactory
{
	ILayoutItem MakeItem(LengthValue length, object item);
	ILayoutItem MakeRepeat(LengthValue length, ILayoutItem what);
	ILayoutItem MakeRandom(LengthValue length, ILayoutItem what);
	ILayoutItem MakeGroup(LengthValue length, ILayoutItem[] items);
}
}
