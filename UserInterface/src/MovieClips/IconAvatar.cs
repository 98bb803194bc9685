/*
 * Avatar control that loads a photo from a path into its render clip. The constructor hides the
 * selection and golden outline clips.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class IconAvatar : Control
	{
        public MovieClip bg;
        public MovieClip render;
        public MovieClip selection;
        public MovieClip iconGoldenOutline;


        public IconAvatar()
        {
            iconGoldenOutline.Visible = selection.Visible = false;
        }

        public void SetIconPath(string path)
        {
            if (FlashTools.LoadPhoto(path, render) )
            {
                // The last child of render is treated as the bitmap the load just added, and its
                // scale is reset to 1.
                Bitmap bitmap = render.GetChildAt(render.NumChildren-1) as Bitmap;
                bitmap.ScaleX = bitmap.ScaleY = 1.0f;
            }
        }
    }
}
