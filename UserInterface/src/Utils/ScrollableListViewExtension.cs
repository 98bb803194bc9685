using System;
using System.Linq;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Utils
{
	public static class ScrollableListViewExtension
	{
		/// <summary>
		/// Caution: modifies the scrollpos, triggers layouts etc.
		/// </summary>
		public static Tuple<int, float> CalculateRelativeDisplacement(this ScrollableListView subject)
		{
			var displayItems = subject.GetAllDisplayItems();
			
			var closestIndex = 0;
			var closestDisplacement = 0f;

            if (displayItems.Any())
			{
				// find closest item
				var closestItem = displayItems.MinBy(item => Math.Abs(subject.Displacement(item)));
				closestIndex = subject.GetItemIndex(closestItem);

				// get displacement
				closestDisplacement = subject.Displacement(closestItem);
			}

			return Tuple.Create(closestIndex, closestDisplacement);
		}

		/// <summary>
		/// Normalized -1 .. 1 range, rounded to negative = left, positive = right
		/// </summary>
		private static float Displacement(this ScrollableListView subject, DisplayObject item)
		{
			// 50% of a regular item and gap between every two items
			float normalizeFactor = 0.5f * (item.Width + subject.Setting.ColumnSpacing);

			float itemDistance = subject.Setting.Strategy.GetItemDistance(item);

			// Example: width 100, spacing 20 gives a factor of 60; a distance of -30 returns -0.5.
			return itemDistance / normalizeFactor;
		}
	}
}
