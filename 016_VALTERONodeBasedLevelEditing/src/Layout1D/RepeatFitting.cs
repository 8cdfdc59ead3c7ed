/*
 * Fills the given space with equal-sized copies of one item.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALTERO.NodeBasedLevelEditing.Layout1D
{
public class RepeatFitting : ILayoutItem
{
	private ILayoutItem itemToRepeat;
	public RepeatFitting(LengthValue length, ILayoutItem what)
	{
		Length = length;
		itemToRepeat = what;
	}

	public LengthValue Length { get; private set; }

	public OutputItem[] Compute(float space)
	{
		// A relative item's length is its weight times the whole space, e.g. R(0.3) in space 10 is
		// 3.
		var itemToRepeatLength = itemToRepeat.Length.Absolute? itemToRepeat.Length.Length : itemToRepeat.Length.Length*space;
		// Rounds space/length to the nearest count with a minimum of one, then stretches each copy
		// to fill the space: space 10 with A(3) gives 3 copies of 3.33.
		var itemCount = System.Math.Max(1, (int)System.Math.Round(space/itemToRepeatLength));
		var itemSpace = space / itemCount;
		var res = new List<OutputItem>();
		for(int i = 0; i < itemCount; i++)
		{
			res.AddRange(itemToRepeat.Compute(itemSpace));
		}
		return res.ToArray();
	}
}
}
