/*
 * Describes how long a layout item wants to be, with A for an absolute length and R for a relative
 * weight, and defines the leaf item, which emits one OutputItem carrying its payload and whatever
 * space its parent assigns.
 */
using UnityEngine;

namespace VALTERO.NodeBasedLevelEditing.Layout1D
{
public struct LengthValue
{
	public bool Absolute;
	public float Length;

	public static LengthValue A(float l)
	{
		return new LengthValue {
			Absolute = true,
			Length = l
		};
	}

	public static LengthValue R(float l)
	{
		return new LengthValue {
			Absolute = false,
			Length = l
		};
	}
}

public class Item : ILayoutItem
{
	private object item;

	public Item(LengthValue length, object item)
	{
		Length = length;
		this.item = item;
	}

	public LengthValue Length { get; private set; }

	public OutputItem[] Compute(float space)
	{
		return new OutputItem[]{
			new OutputItem {
				Length = space,
				Item = item,
			},
		};
	}
}
}
