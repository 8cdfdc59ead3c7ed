/*
 * Lays out child layout items one after another in a given space: absolute children take their
 * stated length, and relative children share what remains in proportion to their weights.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VALTERO.NodeBasedLevelEditing.Layout1D
{
public class Group : ILayoutItem
{
	private ILayoutItem[] items;

	public Group(LengthValue length, params ILayoutItem[] items)
	{
		Length = length;
		this.items = items;
	}

	public LengthValue Length { get; private set; }
	public ILayoutItem[] Items { get { return items; } }

	public OutputItem[] Compute(float space)
	{
		var r = new List<OutputItem>();

		float totalAbsolute = 0, totalRelative = 0;
		int absoluteItemCount = 0;
		for(int i = 0; i < items.Length; i++)
		{
			if (items[i].Length.Absolute)
			{
				totalAbsolute += items[i].Length.Length;
				absoluteItemCount++;
			}
			else
			{
				totalRelative += items[i].Length.Length;
			}
		}

		// Example: space 10 with A(2), R(1), R(3) leaves 8, so the children get 2, 2 and 6.
		var spaceLeft = space - totalAbsolute;

		if (spaceLeft < 0)
		{
			// When the absolute lengths exceed the space they are scaled by space/totalAbsolute
			// and relative children produce no output; e.g. space 3 with A(2), A(4) gives 1 and 2.
			var f = space / totalAbsolute;

			//we can't fit everything in, but that's to be expected, so just shrink everything absolute
			for(int i = 0; i < items.Length; i++)
			{
				if (items[i].Length.Absolute)
				{
					r.AddRange(items[i].Compute(items[i].Length.Length * f));
				}
			}
		}
		else
		{
			for(int i = 0; i < items.Length; i++)
			{
				if (items[i].Length.Absolute)
				{
					r.AddRange(items[i].Compute(items[i].Length.Length));
				}
				else
				{
					r.AddRange(items[i].Compute((items[i].Length.Length / totalRelative) * spaceLeft));
				}
			}
		}

		return r.ToArray();
	}
}
}
