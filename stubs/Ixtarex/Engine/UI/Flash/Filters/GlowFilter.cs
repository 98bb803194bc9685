// Stand-in for the Ixtarex engine's UI glow filter (not rendered; parameters are kept).
namespace Ixtarex.Engine.UI.Flash.Filters
{
	public class GlowFilter : Filter
	{
		public GlowFilter(Color32 color, float blurX = 6, float blurY = 6, float strength = 2, bool inner = false)
		{
			Color = color; BlurX = blurX; BlurY = blurY; Strength = strength; Inner = inner;
		}

		public Color32 Color { get; set; }
		public float BlurX { get; set; }
		public float BlurY { get; set; }
		public float Strength { get; set; }
		public bool Inner { get; set; }
	}
}
