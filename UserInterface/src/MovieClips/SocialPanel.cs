/*
 * Names the menu "socialPanel"; its private Close pops the top of the shared menu stack.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{

    [FastAccessProvider]
    public class SocialPanel : UIMenu
	{
		public SocialPanel() {
			this.Name = "socialPanel";
		}

		private void Close()
		{
			Root.Instance.MenuStack.Pop();
		}

	}
}
