/*
 * Declares display types for a content-download panel. There is a progress-bar type and a control
 * that holds description, download-all and progress text fields, cancel, yes and download-all
 * buttons, a progress bar, and dots, render and icon clips. Both types have fields only and no
 * behaviour.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class DownloadProgressBar : UIProgressBar,
                                       IFastAccess
    {
    }

    public class DownloadContentPanel : Control,
                                        IFastAccess
    {
        public Textfield        textDesc;
        public Textfield        textDownloadAll;
        public Textfield        textProgress;
        public UIButton         btnCancel;
        public UIButton         btnYes;
        public UIButton         btnDownloadAll;
        public UIProgressBar    progressBar;
        public MovieClip        dots;
        public MovieClip        render;
        public MovieClip        iconDLC;
    }
}
