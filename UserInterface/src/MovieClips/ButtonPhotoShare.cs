/*
 * Button type that adds one public MovieClip field, icon, to the behavior it inherits from
 * UIButton.
 */
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [FastAccess]
    public class ButtonPhotoShare : UIButton
    {
        public MovieClip icon;
    }
}
