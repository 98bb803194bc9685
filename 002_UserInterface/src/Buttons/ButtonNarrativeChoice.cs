using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display.Events;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    /// <summary>
    /// Story-choice button type; all behaviour comes from UIButtonBuy.
    /// </summary>
    public class ButtonNarrativeChoice : UIButtonBuy
    {
    }
}
