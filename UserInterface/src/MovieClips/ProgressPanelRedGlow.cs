/*
 * Empty MovieClip subclass with no members of its own, so instances behave as a plain MovieClip
 * under this type name.
 */
using UserInterface.Components;
using UserInterface.Utils;
using Game.Rewards;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public class ProgressPanelRedGlow : MovieClip
    {
    }
}
