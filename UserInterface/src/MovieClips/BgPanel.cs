/*
 * Builds a nine-slice background from the default template on the panel once it reaches the stage.
 */
using System;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
	public class BgPanel : Control
	{
		public BgPanel()
		{
			AddedToStage += BgPanel_AddedToStage;
		}

		protected void BgPanel_AddedToStage(object sender, EventArgs e)
		{
			FlashTools.CreateNineSliceBg(this, Components.NineSliceBgTemplates.Default);
		}
	}
}
