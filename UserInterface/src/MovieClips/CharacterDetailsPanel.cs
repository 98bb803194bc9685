/*
 * Character detail panel parts: a skill icon, description and progress texts, and a progress bar;
 * it holds no logic.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class CharacterDetailsPanel : Control
	{
		public MovieClip iconSkill;
		public Textfield textDesc;
		public Textfield textProgress;
		public UIProgressBar progressBar;
	}
}
