/*
 * Grows a text field a little on each frame while it is on stage and moves it upward as it grows.
 * It detaches both of its handlers once it leaves the stage.
 */
using Game;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using UserInterface.Components;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Flash.Filters;

namespace UserInterface.MovieClips
{
    public class TextIngameHUDMoveRewardCoins : UITextField , IFastAccess
    {
        public TextIngameHUDMoveRewardCoins()
        {
            EnterFrame += TextIngameHUDMoveRewardCoins_EnterFrame;
            RemovedFromStage += TextIngameHUDMoveRewardCoins_RemovedFromStage;
        }

        private void TextIngameHUDMoveRewardCoins_RemovedFromStage(object sender, EventArgs e)
        {
            // Both handlers are unsubscribed here. A later re-add to the stage does not restart
            // the growth, because only the constructor subscribes them.
            EnterFrame -= TextIngameHUDMoveRewardCoins_EnterFrame;
            RemovedFromStage -= TextIngameHUDMoveRewardCoins_RemovedFromStage;
        }

        private void TextIngameHUDMoveRewardCoins_EnterFrame(object sender, EventArgs e)
        {
            // Only ScaleX is checked, so growth stops just short of 1.5. On each step both scales
            // rise by 0.01 and Y drops by 0.15.
            if (ScaleX + 0.01f < 1.5f)
            {
                ScaleX += 0.01f;
                ScaleY += 0.01f;
                this.Y -= 0.15f;
            }
        }
    }
}
