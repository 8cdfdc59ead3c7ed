using VALTERO.NodeBasedLevelEditing.Layout1D;
using VALTERO.Tools;

namespace VALTERO.NodeBasedLevelEditing.LayoutLanguage
{
/// <summary>
/// Builds the Layout1D items for the parser: a name gives an Item, '*' a RepeatFitting, '%' a
/// RepeatRandom drawing from the given generator, and parentheses a Group.
/// </summary>
public class LayoutFactory : ILayoutFactory
{
	private readonly IRandomNumberGenerator prng;

	public LayoutFactory(IRandomNumberGenerator prng)
	{
		this.prng = prng;
	}

	public ILayoutItem MakeItem(LengthValue length, object item)
	{
		return new Item(length, item);
	}

	public ILayoutItem MakeRepeat(LengthValue length, ILayoutItem what)
	{
		return new RepeatFitting(length, what);
	}

	public ILayoutItem MakeRandom(LengthValue length, ILayoutItem what)
	{
		return new RepeatRandom(prng, length, what);
	}

	public ILayoutItem MakeGroup(LengthValue length, ILayoutItem[] items)
	{
		return new Group(length, items);
	}
}
}
