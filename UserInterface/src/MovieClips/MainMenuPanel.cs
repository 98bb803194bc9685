using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface.MovieClips
{
	public class MainMenuPanel : MovieClip
	{
		public MovieClip bg;
		
		
		public MainMenuPanel()
		{
			this.AddedToStage += MainMenuPanel_AddedToStage;
		}
		
		private void MainMenuPanel_AddedToStage(object sender, EventArgs e)
		{
			// Unsubscribes at once so re-adding the panel to the stage never resizes the
			// background twice.
			AddedToStage -= MainMenuPanel_AddedToStage;
			// bg object can be null if the MovieClip is present in the host MovieClip
			if (bg != null)
			{
				// Pivot at the top centre, so the resize grows the background evenly on both
				// sides.
				bg.Pivot = new Ixtarex.Engine.Vector2(bg.Width / 2, 0);
				FlashTools.ResizeBg(bg);
			}

		}
	}
}
