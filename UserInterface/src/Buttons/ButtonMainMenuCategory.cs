/*
 * Main menu category control with a text label whose timeline plays select and deselect
 * animations, stopping at the "selected" frame and at the last frame.
 */
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Buttons
{
	public class ButtonMainMenuCategory : Control
	{
		public MovieClip icon;

		public TextBottomBar textfield;

		public ButtonMainMenuCategory()
		{
			base.AddFrameScript("selected", new FrameScript(MovieClip.StopScript));
			base.AddFrameScript(base.TotalFrames - 1, new FrameScript(MovieClip.StopScript));
		}

		public void Init(string label)
		{
			this.textfield.Label = label;
		}

		public void Select()
		{
			// If the playhead already rests on "selected", the select animation is not restarted.
			if (base.CurrentLabel != "selected")
			{
				base.GotoAndPlay("select");
			}
		}

		public void Deselect()
		{
			// If the playhead already rests on "deselected", the deselect animation is not
			// replayed.
			if (base.CurrentLabel != "deselected")
			{
				base.GotoAndPlay("deselect");
			}
		}
	}
}
