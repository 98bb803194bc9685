// Stand-in for the Ixtarex engine's UI filter base (filters are not rendered).
namespace Ixtarex.Engine.UI.Flash.Filters
{
	public abstract class Filter
	{
	}
}
