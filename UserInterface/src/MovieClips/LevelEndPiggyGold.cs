/*
 * Loads a piggy-bank template into the render clip and drives its animator. ShowRender must run
 * first, because it creates the template, finds the animator on its named child and starts the
 * idle clip. StartAnimation then switches that animator to a non-looping end clip.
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
    public class LevelEndPiggyGold : UITextField , IFastAccess
    {
        public MovieClip bgLeft;
        public MovieClip bgRight;
        public MovieClip iconSC;
        public MovieClip render;
        GameObject piggyObject;
        EmbeddedAnimatorComponent animator;

        internal void StartAnimation()
        {
            // Loop is cleared before the clip name changes, so the end clip does not loop.
            animator.Loop = false;
            animator.CurrentClipName = "piggy_end_level";
        }

        internal void ShowRender()
        {
            piggyObject = FlashTools.LoadTemplate(render, "Templates/PiggyBank.tx", null, false, 150f, 0f, FlashTools.DisplayAlign.FIT, true, false, false);
            animator = piggyObject.GetChildByName("event_piggy_bank", false).GetComponent<EmbeddedAnimatorComponent>();
            animator.CurrentClipName = "piggy_idle";
        }
    }
}
