/*
 * Progress bar type that adds no members; all its behavior comes from UIProgressBar.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	[FastAccess]
	public class ProgressEventProgressBar : UIProgressBar
	{}
}
