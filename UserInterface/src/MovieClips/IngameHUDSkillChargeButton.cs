/*
 * Another subclass of ButtonActivateBooster that adds no members and inherits all of its count and
 * lock display.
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
    public class IngameHUDSkillChargeButton : ButtonActivateBooster , IFastAccess
    {
    }
}
