/*
 * Declares a text field type that exposes two child clips, bg and iconSC, as public fields and has
 * no logic.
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
    public class LevelEndBonusGold : UITextField , IFastAccess
    {
        public MovieClip bg;
        public MovieClip iconSC;
    }
}
