// Stand-in for the Ixtarex engine's stack of menus: the top menu has focus, menus below are hidden unless kept visible.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Controls
{
	public enum StackAction { Push, Pop, Remove, Switch }

	public class ViewsStackActionArgs<T> : EventArgs
	{
		public ViewsStackActionArgs(T target, StackAction action) { Target = target; Action = action; }

		public T Target { get; }
		public StackAction Action { get; }
	}

	public class MenuEventArgs : EventArgs
	{
		public MenuEventArgs(Menu menu, StackAction action) { Menu = menu; Action = action; }

		public Menu Menu { get; }
		public StackAction Action { get; }
	}

	public delegate void MenuStackEventHandler(object sender, MenuEventArgs e);

	public interface IMenusStackOwner
	{
		MenuStack MenuStack { get; }
	}

	public abstract class ViewsStack<T> : IEnumerable<T>
	{
		public abstract T Pop();
		public abstract void Remove(T view);
		public abstract IEnumerator<T> GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class MenuStack : ViewsStack<Menu>
	{
		private readonly List<Menu> stack = new List<Menu>();
		private readonly Dictionary<Type, DisplayObjectContainer> layers = new Dictionary<Type, DisplayObjectContainer>();
		private Menu focused;

		public event MenuStackEventHandler StackChanged;

		public Menu Top { get { return stack.Count > 0 ? stack[stack.Count - 1] : null; } }
		public int Count { get { return stack.Count; } }
		public IReadOnlyList<Menu> Menus { get { return stack; } }

		public void RegisterMenuType(Type menuType, DisplayObjectContainer layer) { layers[menuType] = layer; }

		public bool Contains(Menu menu) { return stack.Contains(menu); }
		public bool Contains(Type menuType) { return stack.Any(menuType.IsInstanceOfType); }

		public Menu GetMenuByType(Type menuType) { return stack.LastOrDefault(menuType.IsInstanceOfType); }
		public T GetMenuByType<T>() where T : Menu { return (T)GetMenuByType(typeof(T)); }

		public Menu Push(Type menuType)
		{
			var existing = GetMenuByType(menuType);
			if (existing != null && existing.SingleInstance)
			{
				if (existing != Top) { Remove(existing); Push(existing); }
				return existing;
			}
			var menu = (Menu)Activator.CreateInstance(menuType);
			Push(menu);
			return menu;
		}

		public Menu Push(Menu menu)
		{
			if (menu == null) return null;
			if (stack.Contains(menu)) Remove(menu);
			var previous = Top;
			var args = new ViewsStackActionArgs<Menu>(menu, StackAction.Push);
			if (previous != null)
			{
				FocusOut(previous, args);
				if (!menu.IsKeepingBelowVisible) previous.Visible = false;
			}
			stack.Add(menu);
			menu.MenuStack = this;
			menu.Visible = true;
			menu.OnAddedToStack(args);
			LayerFor(menu)?.AddChild(menu);
			menu.EnsureInit();
			FocusIn(menu, args);
			StackChanged?.Invoke(this, new MenuEventArgs(menu, StackAction.Push));
			return menu;
		}

		public override IEnumerator<Menu> GetEnumerator() { return stack.ToList().GetEnumerator(); }

		public int GetMenuIndexInStack(Type menuType) { return stack.FindLastIndex(menuType.IsInstanceOfType); }
		public Menu LastInstanceOf(Type menuType) { return GetMenuByType(menuType); }

		/// <summary>Puts a menu at a depth of the stack; below the top it waits hidden, without focus.</summary>
		public Menu Insert(int index, Menu menu)
		{
			if (menu == null) return null;
			if (index >= stack.Count) return Push(menu);
			if (stack.Contains(menu)) Remove(menu);
			index = System.Math.Max(0, index);
			stack.Insert(index, menu);
			menu.MenuStack = this;
			menu.Visible = stack.Skip(index + 1).All(m => m.IsKeepingBelowVisible && m.Visible);
			var layer = LayerFor(menu);
			if (layer != null)
			{
				var above = stack.Skip(index + 1).FirstOrDefault(m => m.Parent == layer);
				layer.AddChildAt(menu, above != null ? layer.GetChildIndex(above) : layer.NumChildren);
			}
			menu.EnsureInit();
			menu.OnAddedToStack(new ViewsStackActionArgs<Menu>(menu, StackAction.Push));
			StackChanged?.Invoke(this, new MenuEventArgs(menu, StackAction.Push));
			return menu;
		}

		public void PopAll()
		{
			while (Top != null) Pop();
		}

		// Every menu leaves, the top first; none below is given the focus on the way.
		public void Clear()
		{
			while (Top != null) Remove(Top, StackAction.Pop, true, false);
		}

		public void Destroy()
		{
			PopAll();
			layers.Clear();
			StackChanged = null;
		}

		public void Remove(Type menuType)
		{
			var menu = GetMenuByType(menuType);
			if (menu != null) Remove(menu);
		}

		public override Menu Pop()
		{
			var top = Top;
			if (top != null) Remove(top, StackAction.Pop);
			return top;
		}

		public override void Remove(Menu menu) { Remove(menu, StackAction.Remove); }

		private void Remove(Menu menu, StackAction action, bool notify = true, bool focusBelow = true)
		{
			int index = stack.IndexOf(menu);
			if (index < 0) return;
			bool wasTop = menu == Top;
			var args = new ViewsStackActionArgs<Menu>(menu, action);
			if (wasTop) FocusOut(menu, args);
			stack.RemoveAt(index);
			menu.OnRemovedFromStack(args);
			menu.Parent?.RemoveChild(menu);
			menu.MenuStack = null;
			if (wasTop && Top != null && focusBelow)
			{
				for (int i = stack.Count - 1; i >= 0; i--)
				{
					stack[i].Visible = true;
					if (!stack[i].IsKeepingBelowVisible) break;
				}
				FocusIn(Top, args);
			}
			if (notify) StackChanged?.Invoke(this, new MenuEventArgs(menu, action));
		}

		public Menu Switch(Menu menu)
		{
			var top = Top;
			if (top != null) Remove(top, StackAction.Switch, false);
			return Push(menu);
		}

		public Menu Switch(Type menuType)
		{
			var top = Top;
			if (top != null) Remove(top, StackAction.Switch, false);
			return Push(menuType);
		}

		public void PopAllAbove(Menu menu)
		{
			while (Top != null && Top != menu && stack.Contains(menu)) Pop();
		}

		public void PopAllAbove(Type menuType)
		{
			var menu = GetMenuByType(menuType);
			if (menu != null) PopAllAbove(menu);
		}

		private void FocusIn(Menu menu, ViewsStackActionArgs<Menu> args)
		{
			focused = menu;
			menu.OnFocusIn(args);
			if (focused == menu) menu.DispatchFocusIn(new FocusEventArgs(false, false));
		}

		private void FocusOut(Menu menu, ViewsStackActionArgs<Menu> args)
		{
			if (menu != focused) return;
			focused = null;
			menu.OnFocusOut(args);
			menu.DispatchFocusOut(new FocusEventArgs(false, false));
		}

		private DisplayObjectContainer LayerFor(Menu menu)
		{
			for (var t = menu.GetType(); t != null; t = t.BaseType)
				if (layers.TryGetValue(t, out var layer)) return layer;
			return layers.Values.FirstOrDefault();
		}
	}
}
