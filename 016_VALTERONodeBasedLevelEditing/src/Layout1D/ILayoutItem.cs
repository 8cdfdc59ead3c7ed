namespace VALTERO.NodeBasedLevelEditing.Layout1D
{
/// <summary>
/// A node of a one-dimensional layout: it has a length of its own and splits the space it is
/// given into output items.
/// </summary>
public interface ILayoutItem
{
	LengthValue Length { get; }
	OutputItem[] Compute(float space);
}

/// <summary>
/// One placed leaf: the item it stands for and the length it was given.
/// </summary>
public struct OutputItem
{
	public float Length;
	public object Item;
}
}
