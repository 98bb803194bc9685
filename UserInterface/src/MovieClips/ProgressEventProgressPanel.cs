/*
 * Sets up a progress event's panel only while the event's score is below its maximum, and records
 * that in HasProgress. In that case it sets the localized title, picks frames for the two suitcase
 * clips from the claim count, and loads a fixed character into render once the panel is on the
 * stage.
 */
using System;
using Game.DataTables;
using Game.Rewards;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;
using static Ixtarex.Engine.UI.Animation.TweenPresets;

namespace UserInterface.MovieClips {
    public class ProgressEventProgressPanel : EventProgressPanel {
        [Fast] public MovieClip arrow;
        [Fast] public MovieClip suitcaseLeft;
        [Fast] public MovieClip suitcaseRight;
        [Fast] public MovieClip cross;

        public ProgressEventProgressPanel(ProgressEvent progressEvent) {

            // A null event, or a score at or above MaxScore, leaves HasProgress false and skips
            // all setup below.
            HasProgress = progressEvent != null && progressEvent.Scoring.Score < progressEvent.Scoring.MaxScore;

            if (HasProgress) {
                textTitle.HtmlText = Root.Instance.Localization.FormatString(progressEvent.Title);

                // With ClaimsCount 1 the left frame is 0 and the right is 1. With ClaimsCount 3
                // the left is 2 and the right is capped at 2.
                suitcaseLeft.GotoAndStop(progressEvent.Rewarding.ClaimsCount - 1);
                suitcaseRight.GotoAndStop(Math.Min(2, progressEvent.Rewarding.ClaimsCount));

                // The character is loaded only once the panel has a stage. If there is none yet,
                // loading waits for AddedToStage.
                if (Stage == null) {
                    AddedToStage += ProgressEventProgressPanel_AddedToStage;
                } else {
                    RefreshRender();
                }
            }
        }

        private void ProgressEventProgressPanel_AddedToStage(object sender, EventArgs e) {
            // The handler detaches itself, so the render loads once even if the panel is added to
            // the stage again.
            AddedToStage -= ProgressEventProgressPanel_AddedToStage;
            RefreshRender();
        }

        private void RefreshRender() {
            BattlePassDataProvider battlePassDataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            FlashTools.LoadCharacter(render, characterDataTable.Characters["C_MinnieVacation"]);
        }
    }
}
