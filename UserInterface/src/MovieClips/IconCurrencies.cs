/*
 * Movie clip for a currency icon whose frame is chosen by label.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    public class IconCurrencies : MovieClip
    {
        public IconCurrencies()
        {
        }

        /// <summary>
        /// Jumps to the frame labelled with the given type and stays there.
        /// </summary>
        public IconCurrencies(string type)
        {
            this.GotoAndStop(type);
        }
    }
}
