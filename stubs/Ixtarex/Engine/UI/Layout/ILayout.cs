// Stand-in for the Ixtarex engine's UI layout interface.
using Ixtarex.Engine.UI.Flash.Display;

namespace Ixtarex.Engine.UI.Layout
{
	public interface ILayout
	{
		DisplayObjectContainer Container { get; set; }
		void UpdateLayout();
	}
}
