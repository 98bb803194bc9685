// Stand-in for the Ixtarex engine's ContainerControl (native engine library absent).
namespace Ixtarex.Engine.UI.Controls
{
	public class ContainerControl : Control
	{
	}
}
