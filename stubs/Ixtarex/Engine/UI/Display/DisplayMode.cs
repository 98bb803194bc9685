// Stand-in for the Ixtarex engine's UI display modes (native engine library absent).
namespace Ixtarex.Engine.UI.Display
{
	public enum DisplayMode
	{
		Normal,
		Selection,
		Wireframe
	}
}
