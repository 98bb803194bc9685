/*
 * Declares a control that adds no members or behaviour to its Control base.
 */
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
    [RuntimeFastControl_dynamic]
    public class PageDot : Control
    {
    }
}
