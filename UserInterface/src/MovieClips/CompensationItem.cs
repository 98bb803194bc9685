/*
 * Declares two field-only display types for compensation entries: a text-field type, and a control
 * that exposes an amount text field and an icon clip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class TextCompensationItem : UITextField,
                                        IFastAccess
    {
    }

    public class CompensationItem : Control,
                                    IFastAccess
    {
        public UITextField          textAmount;
        public MovieClip            icon;
    }
}
