/*
 * Converts a ScrollingList's PositionRatio into the nearest item index and a signed offset from
 * that item.
 */
using System;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
	public static class ScrollingListExtension
	{
		public static Tuple<int, float> CalculateRelativeDisplacement(this ScrollingList subject)
		{
			int closestIndex = 0;
			float closestDisplacement = 0f;

			if (subject.ItemCount > 1)
			{
				// The fractional index is rounded half up, and the offset is scaled to (-1, 1]
				// with its sign flipped. For example, 5 items at ratio 0.3 give 1.2, which yields
				// index 1 and offset -0.4. Lists with 0 or 1 item return (0, 0).
				float itemIdx = subject.PositionRatio * (subject.ItemCount - 1);
				closestIndex = (int) ((itemIdx + 0.5f) / 1);
				closestDisplacement = -((itemIdx + 0.5f) % 1 - 0.5f) * 2f;
			}

			return Tuple.Create(closestIndex, closestDisplacement);
		}
	}
}
