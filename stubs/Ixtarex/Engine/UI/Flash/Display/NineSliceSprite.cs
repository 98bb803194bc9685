// Stand-in for the Ixtarex engine's nine-slice scaled image (not rendered; size and corner sizes are kept).
namespace Ixtarex.Engine.UI.Flash.Display
{
	public class NineSliceSprite : DisplayObject
	{
		public NineSliceSprite(string imagePath, float width, float height, float bottomLeft = 0, float topRight = 0, float bottomRight = 0, float topLeft = 0)
		{
			ImagePath = imagePath;
			BottomLeft = bottomLeft;
			TopRight = topRight;
			BottomRight = bottomRight;
			TopLeft = topLeft;
			SetContentSize(new Vector2(width, height));
		}

		public string ImagePath { get; }
		public float BottomLeft { get; }
		public float TopRight { get; }
		public float BottomRight { get; }
		public float TopLeft { get; }
	}
}
