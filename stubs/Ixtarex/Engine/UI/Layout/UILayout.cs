// Stand-in for the Ixtarex engine's base UI layout (children placed in a row, column or grid).
using System.Linq;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Layout
{
	public abstract class UILayout : ILayout
	{
		public DisplayObjectContainer Container { get; set; }
		public HorizontalAnchor HAnchor { get; set; }
		public VerticalAnchor VAnchor { get; set; }
		public float HSpacing { get; set; }
		public float VSpacing { get; set; }

		public virtual void UpdateLayout()
		{
			if (Container == null) return;
			var items = Container.Children.Where(c => c.Visible).ToArray();
			var area = Container.LocalViewport.IsValid ? Container.GlobalToLocal(Container.Stage.GlobalViewport) : Container.LocalBounds;
			Arrange(items, area);
		}

		protected abstract void Arrange(DisplayObject[] items, Flash.Geom.Rectangle area);
	}

	public class VerticalLayout : UILayout
	{
		protected override void Arrange(DisplayObject[] items, Flash.Geom.Rectangle area)
		{
			items.Distribute(area, VAnchor == VerticalAnchor.None ? VerticalAnchor.Top : VAnchor, VSpacing, true, HorizontalAnchor.None, 0, false);
		}
	}

	public class HorizontalLayout : UILayout
	{
		protected override void Arrange(DisplayObject[] items, Flash.Geom.Rectangle area)
		{
			items.Distribute(area, VerticalAnchor.None, 0, true, HAnchor == HorizontalAnchor.None ? HorizontalAnchor.Left : HAnchor, HSpacing, false);
		}
	}

	public class GridLayout : UILayout
	{
		public enum GridLayoutOrientation { Horizontal, Vertical }

		public GridLayoutOrientation Orientation { get; set; } = GridLayoutOrientation.Vertical;
		public float CellWidth { get; set; }
		public float CellHeight { get; set; }

		protected override void Arrange(DisplayObject[] items, Flash.Geom.Rectangle area)
		{
			float x = area.Left, y = area.Top, rowSize = 0;
			foreach (var item in items)
			{
				var b = item.GetBounds(item.Parent);
				float w = CellWidth > 1 ? CellWidth : b.Width, h = CellHeight > 1 ? CellHeight : b.Height;
				if (Orientation == GridLayoutOrientation.Vertical && x > area.Left && x + w > area.Right) { x = area.Left; y += rowSize + VSpacing; rowSize = 0; }
				if (Orientation == GridLayoutOrientation.Horizontal && y > area.Top && y + h > area.Bottom) { y = area.Top; x += rowSize + HSpacing; rowSize = 0; }
				item.X += x - (b.IsValid ? b.Left : item.X);
				item.Y += y - (b.IsValid ? b.Top : item.Y);
				if (Orientation == GridLayoutOrientation.Vertical) { x += w + HSpacing; rowSize = System.Math.Max(rowSize, h); }
				else { y += h + VSpacing; rowSize = System.Math.Max(rowSize, w); }
			}
		}
	}
}
