// Stand-in for the Ixtarex engine's tween presets (imported with `using static`; no preset is called).
namespace Ixtarex.Engine.UI.Animation
{
	public static class TweenPresets
	{
	}
}
