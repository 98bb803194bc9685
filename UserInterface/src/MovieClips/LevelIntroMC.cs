/*
 * Holds the level-intro controls: a level display with number and hard-mode text fields and a
 * skill icon, and an ad button. The button's Refresh moves its icon to the frame labeled after its
 * booster type.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
    public class LevelDisplay : Control
    {
        public Textfield textLevelNumber = null;
        public Textfield textHard = null;
        public IconSkill iconSkill = null;
    }

    public class ButtonLevelIntroAd : Components.UIButton
    {
        public MovieClip iconVideo;
        public MovieClip iconTick;
        public MovieClip icon;
        public Game.Boosters.BoosterType BoosterType;

        public void Refresh()
        {
            var labelName = BoosterType.ToString();

            // ExtraMove uses the frame label "ExtraMoveSlot", and every other booster uses its
            // enum name as the label.
            if (BoosterType == Game.Boosters.BoosterType.ExtraMove)
            {   
                labelName += "Slot";
            }
            
            icon.GotoAndStop(labelName);
        }
    }
}
