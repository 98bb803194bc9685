// Stand-in for the Ixtarex engine's virtualised list control (native engine library absent).
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class ListView : Control
	{
		protected readonly Sprite holder = new Sprite();
		protected readonly List<DisplayObject> items = new List<DisplayObject>();
		protected int itemCount;
		private readonly Type itemType;

		public ListView() : this(null) { }

		public ListView(Type itemType)
		{
			this.itemType = itemType;
			holder.Name = "holder";
			AddChild(holder);
		}

		public event EventHandler ItemCountSet;

		public Func<int, object, DisplayObject> CreateItemFunction { get; set; }

		public virtual ILayout Layout { get; set; }

		public int ItemCount
		{
			get { return itemCount; }
			set
			{
				itemCount = value;
				ItemCountSet?.Invoke(this, EventArgs.Empty);
				DisplayList();
			}
		}

		public IEnumerable<DisplayObject> GetDisplayedItems() { return items.ToArray(); }

		public virtual void DisplayList()
		{
			for (int i = items.Count - 1; i >= 0; i--) RemoveItem(items[i], i);
			for (int i = 0; i < itemCount; i++)
			{
				var item = AddDisplayItem(i);
				AddItem(item, i);
				SetItem(item, i);
			}
			UpdateLayout();
		}

		public void RefreshItems()
		{
			for (int i = 0; i < items.Count; i++) SetItem(items[i], GetItemIndex(items[i]));
		}

		protected virtual DisplayObject AddDisplayItem(int index)
		{
			if (CreateItemFunction != null) return CreateItemFunction(index, null);
			return itemType != null ? (DisplayObject)Activator.CreateInstance(itemType) : new Sprite();
		}

		protected virtual void SetItem(DisplayObject item, int index) { }

		public virtual int GetItemIndex(DisplayObject item) { return items.IndexOf(item); }

		public virtual DisplayObject GetItemByDataIndex(int index) { return index >= 0 && index < items.Count ? items[index] : null; }

		protected internal virtual void AddItem(DisplayObject item, int index)
		{
			items.Add(item);
			holder.AddChild(item);
		}

		protected internal virtual void RemoveItem(DisplayObject item, int itemIndex = -1)
		{
			items.Remove(item);
			holder.RemoveChild(item);
		}
	}
}
