/*
 * Declares a movie clip type that exposes two child clips, bg and iconSkill, as public fields and
 * has no behavior.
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
    public class IngameHUDSkillButtonAnim : MovieClip , IFastAccess
    {
        public MovieClip bg;
        public MovieClip iconSkill;
    }
}
