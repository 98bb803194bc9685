/*
 * Extends the shared progress bar with a second, masked fill that shows possible progress, and
 * sets the sounds played while the bar fills.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;

using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class QuestProgressBar : UIProgressBar
    {
        public MovieClip        possibleMsk     = null;
        public MovieClip        possibleFill    = null;

        public QuestProgressBar() : base()
        {
            // The possible-progress mask starts almost closed, with a tiny non-zero width rather
            // than zero.
            possibleMsk.Width       = 0.001f;            
            FillAudioStart = "sfx_ui_progress_bar";
            FillAudioStop = "sfx_ui_progress_bar_stop";
        }

        public void SetPossibleProgress(float percent)
        {
            // percent is a 0 to 1 fraction of the fill's width. For example, 0.5 on a fill 200
            // wide opens the mask to 100.
            possibleMsk.Width = possibleFill.Width * percent;
        }
    }
}
