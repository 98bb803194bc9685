using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Display.Events;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Menu button type with no members; all behaviour comes from UIButton.
    /// </summary>
    public class ButtonMainMenuPhotoWall : UIButton
    {
    }
}
