using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display.Events;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Skip button type with no members; all behaviour comes from UIButton.
    /// </summary>
    public class ButtonNarrativeSkip : UIButton
    {
    }
}
