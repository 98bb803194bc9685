/*
 * Empty button subclass that adds nothing to UIButton.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    public class ButtonMainMenuPhotoWall : UIButton
    {
    }
}
