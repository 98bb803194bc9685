// Stand-in for the Ixtarex engine's default UI raycaster: picks the topmost visible, touchable object under the touch point.
using Ixtarex.Engine.UI.Display;
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine
{
	public class DefaultRaycaster : IRaycaster
	{
		private Stage stage;

		public void SetStage(Stage stage) { this.stage = stage; }

		public DisplayObject Raycast(DisplayObject root, Line3 line, SelectionFlags flags)
		{
			return Pick(root, new Vector2(line.End.X, line.End.Y));
		}

		private static DisplayObject Pick(DisplayObject obj, Vector2 screen)
		{
			if (!obj.Visible) return null;
			if (obj is DisplayObjectContainer c)
			{
				for (int i = c.NumChildren - 1; i >= 0; i--)
				{
					if (Pick(c.GetChildAt(i), screen) is DisplayObject hit)
						return c.MouseChildren ? hit : c.MouseEnabled ? c : null;
				}
				if (c is Stage || !c.MouseEnabled) return null;
				return c is Sprite s && s.Graphics.Bounds.IsValid && s.Graphics.Bounds.ContainsPoint(c.GlobalToLocal(screen)) ? c : null;
			}
			if (obj is InteractiveObject io && !io.MouseEnabled) return null;
			return obj.HitTestPoint(screen) ? obj : null;
		}
	}
}
