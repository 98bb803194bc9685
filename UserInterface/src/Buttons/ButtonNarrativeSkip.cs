/*
 * Empty button subclass that adds nothing to UIButton.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.Buttons
{
    public class ButtonNarrativeSkip : UIButton
    {
    }
}
