/*
 * Empty button subclass that adds nothing to UIButtonBuy.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    public class ButtonNarrativeChoice : UIButtonBuy
    {
    }
}
