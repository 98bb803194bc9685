/*
 * A UIButton for the in-game HUD whose constructor gives its skill-ready text field the ready
 * label ID.
 */
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class IngameHUDSkillButton : UIButton
    {
        public IngameHUDSkillButtonAnim bg;

        public SkillDisplayReady skillReadyTooltip;

        public IngameHUDSkillButton()
        {
            skillReadyTooltip.LabelID = "UI.IngameSkillReady";
        }
    }
}
