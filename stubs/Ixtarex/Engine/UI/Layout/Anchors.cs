// Stand-in for the Ixtarex engine's UI anchor enums; spellings used by callers share values.
namespace Ixtarex.Engine.UI.Layout
{
	public enum HorizontalAnchor
	{
		None = 0, Left = 1, Center = 2, Right = 3, Stretch = 4,
		LEFT = Left, left = Left,
		CENTER = Center, center = Center, Middle = Center, MIDDLE = Center, HCENTER = Center, Centered = Center,
		RIGHT = Right, right = Right,
		BothSides = Stretch
	}

	public enum VerticalAnchor
	{
		None = 0, Top = 1, Center = 2, Bottom = 3, Stretch = 4, Above = 5, Below = 6, Hide = 7,
		NONE = None,
		TOP = Top,
		CENTER = Center, center = Center, Middle = Center, CenterRange = Center,
		BOTTOM = Bottom, BOTTOM_SAFE_LOCAL_VIEWPORT = Bottom
	}
}
