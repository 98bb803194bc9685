/*
 * Inherits BgPanel's stage-time nine-slice background unchanged and adds no members of its own.
 */
namespace UserInterface.MovieClips
{
	public class BgPanelLarge : BgPanel
	{
	}
}
