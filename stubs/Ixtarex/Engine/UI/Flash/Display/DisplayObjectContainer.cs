// Stand-in for the Ixtarex engine's DisplayObjectContainer: a real display list (native engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class DisplayObjectContainer : InteractiveObject
	{
		private readonly List<DisplayObject> children = new List<DisplayObject>();

		// A blank placeholder (its SWF symbol absent) answers the lookups its symbol would: any named or indexed child.
		private bool isBlank;

		[ThreadStatic] private static int bindDepth;
		private const int MaxBindDepth = 6;

		public DisplayObjectContainer()
		{
			BindFields();
		}

		public IReadOnlyList<DisplayObject> Children { get { return children.ToArray(); } }
		public int NumChildren { get { return children.Count; } }
		public bool MouseChildren { get; set; } = true;
		public bool NeedsAdvance { get; set; }

		public event EventHandler EnterFrame;

		public DisplayObject AddChild(DisplayObject child)
		{
			return AddChildAt(child, child.Parent == this ? children.Count - 1 : children.Count);
		}

		public DisplayObject AddChildAt(DisplayObject child, int index)
		{
			if (child == null) throw new ArgumentNullException(nameof(child));
			if (child == this) throw new ArgumentException("A container cannot be its own child.");
			if (child.Parent == this)
			{
				children.Remove(child);
				children.Insert(System.Math.Max(0, System.Math.Min(index, children.Count)), child);
				return child;
			}
			child.Parent?.RemoveChild(child);
			children.Insert(System.Math.Max(0, System.Math.Min(index, children.Count)), child);
			child.Parent = this;
			if (Stage != null) child.NotifyAddedToStage();
			return child;
		}

		/// <summary>Puts the child just below the given object (or the child of this container that holds it), else on top.</summary>
		public DisplayObject AddChildAt(DisplayObject child, DisplayObject below)
		{
			var o = below;
			while (o != null && o.Parent != this) o = o.Parent;
			return AddChildAt(child, o != null ? children.IndexOf(o) : children.Count);
		}

		public DisplayObject RemoveChild(DisplayObject child)
		{
			if (child == null || child.Parent != this) return child;
			if (Stage != null) child.NotifyRemovedFromStage();
			children.Remove(child);
			child.Parent = null;
			return child;
		}

		public DisplayObject RemoveChildAt(int index)
		{
			return RemoveChild(children[index]);
		}

		public void RemoveAllChildren()
		{
			for (int i = children.Count - 1; i >= 0; i--) RemoveChildAt(i);
		}

		public DisplayObject GetChildAt(int index)
		{
			while (index >= children.Count && (SymbolPlaceholder.Create(this, null) ?? (isBlank ? AddChild(Blank(null)) : null)) != null) { }
			return children[index];
		}
		public int GetChildIndex(DisplayObject child) { return children.IndexOf(child); }
		public bool Contains(DisplayObject child)
		{
			for (var o = child; o != null; o = o.Parent) if (o == this) return true;
			return false;
		}

		public void SetChildIndex(DisplayObject child, int index)
		{
			if (children.Remove(child)) children.Insert(System.Math.Max(0, System.Math.Min(index, children.Count)), child);
		}

		public DisplayObject GetChildByName(string name)
		{
			return FindChild(name) ?? SymbolPlaceholder.Create(this, name) ?? (isBlank && name != null ? AddChild(Blank(name)) : null);
		}

		private DisplayObject FindChild(string name)
		{
			foreach (var c in children) if (c.Name == name) return c;
			return null;
		}

		private static MovieClip Blank(string name) => new MovieClip { Name = name, isBlank = true, OnTimeline = true };

		public T GetChildByName<T>(string name) where T : DisplayObject
		{
			var child = FindChild(name);
			return (child ?? SymbolPlaceholder.Create(this, name, typeof(T)) ?? (isBlank && name != null ? AddChild(Blank(name)) : null)) as T;
		}

		public IEnumerable<T> EnumerateAllChildren<T>() where T : DisplayObject
		{
			foreach (var c in children.ToArray())
			{
				if (c is T t) yield return t;
				if (c is DisplayObjectContainer sub)
					foreach (var d in sub.EnumerateAllChildren<T>()) yield return d;
			}
		}

		public override Rectangle UpdateLocalBounds()
		{
			var r = base.UpdateLocalBounds();
			foreach (var c in children)
			{
				if (!c.Visible) continue;
				r = r.Union(c.LocalBounds.Transform(c.Matrix));
			}
			return r;
		}

		public virtual void Advance(ref TimeSpan dt) { }

		internal void AdvanceTree(ref TimeSpan dt)
		{
			Advance(ref dt);
			if (!Visible) return;
			EnterFrame?.Invoke(this, EventArgs.Empty);
			foreach (var c in children.ToArray())
			{
				if (c.Parent == this && c is DisplayObjectContainer sub) sub.AdvanceTree(ref dt);
			}
		}

		internal override void DoDisplay(IntPtr renderHandler, DisplayParams displayParams)
		{
			foreach (var c in children.ToArray())
			{
				if (!c.Visible) continue;
				var p = displayParams;
				p.matrix = c.Matrix * displayParams.matrix;
				c.DoDisplay(renderHandler, p);
			}
		}

		public override void Dispose()
		{
			if (IsDisposed) return;
			foreach (var c in children.ToArray()) c.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Without SWF assets, every null field or auto-property typed as a display object (declared by a class outside
		/// the engine) gets a blank instance of its type, named after it and added as a child, before the derived
		/// constructor body runs.
		/// </summary>
		private void BindFields()
		{
			if (bindDepth >= MaxBindDepth) return;
			var engine = typeof(DisplayObject).Assembly;
			bindDepth++;
			try
			{
				for (var type = GetType(); type != null && type.Assembly != engine; type = type.BaseType)
				{
					foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var ft = field.FieldType;
						if (!typeof(DisplayObject).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters) continue;
						if (type.IsAssignableFrom(ft) || field.GetValue(this) != null) continue;
						string name = field.Name;
						MemberInfo member = field;
						if (name.StartsWith("<"))
						{
							int end = name.IndexOf('>');
							if (end < 0) continue;
							name = name.Substring(1, end - 1);
							member = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
						}
						if (!IsExported(member)) continue;
						var child = FindChild(name);
						if (child == null || !ft.IsInstanceOfType(child))
						{
							child = CreateBlank(ft);
							if (child == null) continue;
							child.Name = name;
							child.OnTimeline = true;
							if (child is DisplayObjectContainer blank)
							{
								blank.isBlank = true;
								if (blank is Controls.Control) blank.AddChild(new Text.Textfield { OnTimeline = true });
								SymbolPlaceholder.CastMembers(field, blank);
							}
							AddChild(child);
						}
						field.SetValue(this, child);
					}
				}
			}
			finally
			{
				bindDepth--;
			}
		}

		// The movie fills what the code exports to it: its public members and those marked [ExportVarToFla].
		private static bool IsExported(MemberInfo member)
		{
			if (member == null) return false;
			if (member.IsDefined(typeof(ExportVarToFlaAttribute), true)) return true;
			return member is FieldInfo field ? field.IsPublic : ((PropertyInfo)member).GetMethod?.IsPublic == true;
		}

		internal static DisplayObject CreateBlank(Type type)
		{
			try
			{
				var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null) return (DisplayObject)ctor.Invoke(null);
				foreach (var c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					var ps = c.GetParameters();
					if (ps.All(p => p.HasDefaultValue)) return (DisplayObject)c.Invoke(ps.Select(p => p.DefaultValue).ToArray());
				}
			}
			catch (TargetInvocationException)
			{
			}
			return null;
		}
	}
}
