/*
 * Sorts store items: bundles first, then items with an Index in ascending Index order before items
 * without one, with ties broken by ascending price.
 */
using System.Collections.Generic;
using Ixtarex.CaptainPlanet;

namespace UserInterface.Screens
{
	internal class SecondaryStorePageOrder : IComparer<IapStoreItem>
	{
		public int Compare(IapStoreItem x, IapStoreItem y)
		{
			// Comparing y to x puts true before false.
			int order = y.HasBundleItems.CompareTo(x.HasBundleItems);
			if (order == 0)
			{
				order = y.Index.HasValue.CompareTo(x.Index.HasValue);
				if (order == 0)
				{
					// Both items have an Index here, or neither does.
					if (x.Index.HasValue)
					{
						order = x.Index.Value.CompareTo(y.Index.Value);
					}
					if (order == 0)
					{
						order = x.PriceValue.CompareTo(y.PriceValue);
					}
				}
			}
			return order;
		}
	}
}
