/*
 * When given a path, this MovieClip starts loading that asset into itself without awaiting it. The
 * parameterless constructor loads nothing.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class ButtonOffersRender : MovieClip
    {
        public ButtonOffersRender()
        {
        }

        public ButtonOffersRender(string Path)
        {
            FlashTools.LoadIrisAssetAsync(Path, this).FireAndForgetTask();
        }
    }
}
