// Stand-in for the Ixtarex engine's scrollable list view: its items and the distance of each from the view's centre.
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	public class ScrollableListView : ListView
	{
		public class ScrollStrategy
		{
			private readonly ScrollableListView list;

			public ScrollStrategy(ScrollableListView list) { this.list = list; }

			/// <summary>Horizontal distance from the view's centre to the item's centre, in the list's space.</summary>
			public float GetItemDistance(DisplayObject item)
			{
				var b = item.GetBounds(list);
				var view = list.LocalViewport;
				float center = view.IsValid ? view.Center.X : 0f;
				return b.IsValid ? b.Center.X - center : item.X - center;
			}
		}

		public class ListSetting
		{
			public float ColumnSpacing { get; set; }
			public ScrollStrategy Strategy { get; set; }
		}

		public ScrollableListView(Type itemType = null) : base(itemType)
		{
			Setting = new ListSetting { Strategy = new ScrollStrategy(this) };
		}

		public ListSetting Setting { get; }

		public IEnumerable<DisplayObject> GetAllDisplayItems() { return GetDisplayedItems(); }
	}
}
