// Stand-in for the Ixtarex engine's virtualised list control (native engine library absent).
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class ListViewItemEventArgs : EventArgs
	{
		public ListViewItemEventArgs(DisplayObject displayItem, int index) { DisplayItem = displayItem; Index = index; }

		public DisplayObject DisplayItem { get; }
		public int Index { get; }
	}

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
		public event EventHandler<ListViewItemEventArgs> ItemTap;
		public event EventHandler<ListViewItemEventArgs> ItemDisposed;
		public event EventHandler LayoutEnd;

		public Func<int, object[], DisplayObject> CreateItemFunction { get; set; }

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

		public DisplayObject[] GetDisplayedItems() { return items.ToArray(); }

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

		public override void UpdateLayout()
		{
			base.UpdateLayout();
			LayoutEnd?.Invoke(this, EventArgs.Empty);
		}

		protected internal virtual void AddItem(DisplayObject item, int index)
		{
			items.Add(item);
			holder.AddChild(item);
			if (item is InteractiveObject io) io.TouchTap += OnItemTap;
		}

		protected internal virtual void RemoveItem(DisplayObject item, int itemIndex = -1)
		{
			if (item is InteractiveObject io) io.TouchTap -= OnItemTap;
			items.Remove(item);
			holder.RemoveChild(item);
			ItemDisposed?.Invoke(this, new ListViewItemEventArgs(item, itemIndex));
		}

		private void OnItemTap(object sender, TouchEventArgs e)
		{
			var item = (DisplayObject)sender;
			ItemTap?.Invoke(this, new ListViewItemEventArgs(item, GetItemIndex(item)));
		}
	}
}
