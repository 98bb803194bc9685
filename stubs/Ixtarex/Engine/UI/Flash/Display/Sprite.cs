// Stand-in for the Ixtarex engine's Sprite (native engine library absent).
namespace Ixtarex.Engine.UI.Flash.Display
{
	public class Sprite : DisplayObjectContainer
	{
		private Graphics graphics;

		public Graphics Graphics { get { return graphics ?? (graphics = new Graphics()); } }

		public bool ButtonMode { get; set; }

		public override Geom.Rectangle UpdateLocalBounds()
		{
			var r = base.UpdateLocalBounds();
			return graphics != null ? r.Union(graphics.Bounds) : r;
		}
	}
}
