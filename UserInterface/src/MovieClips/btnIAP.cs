/*
 * A UIButton subtype with no added behaviour, used for IAPCard's buy button.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [BindComponent]
    public class btnIAP : UserInterface.Components.UIButton
    {
        public btnIAP() : base() { }
    }
}
