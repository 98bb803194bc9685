/*
 * Declares another empty control type that adds nothing to its Control base beyond marking itself
 * with IFastAccess.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Flash.Filters;

namespace UserInterface.MovieClips
{
    public class BgRequirements : Ixtarex.Engine.UI.Controls.Control , IFastAccess
    {
    }
}
