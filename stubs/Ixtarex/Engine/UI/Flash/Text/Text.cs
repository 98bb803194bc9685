// Stand-in for the Ixtarex engine's static (non-editable) text display object.
namespace Ixtarex.Engine.UI.Flash.Text
{
	public class Text : Display.InteractiveObject
	{
	}
}
