/*
 * An empty text-field subclass marked with Aspect, used as the piggy bank's "full" tooltip.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    [Aspect]
    public class ButtonPiggyBankTooltip : UITextField
    {
        public ButtonPiggyBankTooltip()
        {
        }
    }
}
