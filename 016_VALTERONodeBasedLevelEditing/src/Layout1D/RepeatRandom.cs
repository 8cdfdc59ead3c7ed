/*
 * Fills the space with randomly chosen items, drawn from a Group's children or else from the
 * single item, then scales the picks so that they add up to exactly the space.
 */
using UnityEngine;
using System.Collections.Generic;
using VALTERO.Tools;

namespace VALTERO.NodeBasedLevelEditing.Layout1D
{
public class RepeatRandom : ILayoutItem
{
	private ILayoutItem itemToRepeat;
	private readonly IRandomNumberGenerator prng;
	public RepeatRandom(IRandomNumberGenerator prng, LengthValue length, ILayoutItem what)
	{
		this.prng = prng;
		Length = length;
		itemToRepeat = what;
	}

	public LengthValue Length { get; private set; }

	public OutputItem[] Compute(float space)
	{
		var items = new List<ILayoutItem>();
		if (itemToRepeat is Group)
			items.AddRange((itemToRepeat as Group).Items);
		else
			items.Add(itemToRepeat);

		var fittedItems = new List<ILayoutItem>();
		var spaceLeft = space;
		float spaceUsed = 0;
		// Prevents the loop from running forever when no candidate has a positive length.
		bool anyPositive = items.Exists(c => (c.Length.Absolute? c.Length.Length : c.Length.Length*space) > 0);
		while(spaceLeft > 0 && anyPositive)
		{
			//pick an item randomly
			var idx = prng.Range(0, items.Count);
			var item = items[idx];

			//if it fits, use it
			var itemLength = item.Length.Absolute? item.Length.Length : item.Length.Length*space;
			// A pick is accepted while it is at most twice the remaining space, so the last pick
			// can overshoot and make spaceLeft negative, which ends the loop.
			if (itemLength > spaceLeft*2)
				break;

			spaceLeft -= itemLength;
			spaceUsed += itemLength;

			fittedItems.Add(item);
		}

		// Example: space 10 with A(4) picks 4, 4 and 4 for 12 used, then f = 10/12 makes each
		// 3.33.
		float f = space / spaceUsed;
		var res = new List<OutputItem>();
		foreach(var fi in fittedItems)
		{
			var itemLength = fi.Length.Absolute? fi.Length.Length : fi.Length.Length*space;
			res.AddRange(fi.Compute(itemLength*f));
		}

		return res.ToArray();
	}
}
}
