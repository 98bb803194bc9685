/*
 * Loads a PNG picked by the given id into the render clip and, when loading succeeds, resets the
 * loaded bitmap to unscaled size and centres it on the clip's origin.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class IPLogo : Ixtarex.Engine.UI.Controls.Control
    {
        public MovieClip hitzone;
        public MovieClip render;

        public void ShowLogo(string IpId)
        {
            if (FlashTools.LoadPhoto("Menus/images/IPLogos/IP_" + IpId + ".png", render))
            {
                var loadedPic = render.GetChildAt(1) as Bitmap;


                loadedPic.ScaleX = loadedPic.ScaleY = 1f;
                // Moving back by half the size centres the picture, so a 200 by 100 bitmap ends up
                // at (-100, -50).
                loadedPic.X = -loadedPic.Width / 2;
                loadedPic.Y = -loadedPic.Height / 2;
            }
        }
    }
}
