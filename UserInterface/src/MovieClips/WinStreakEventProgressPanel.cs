/*
 * Fills up to three reward slots, each a reward clip with a matching cross, from the win-streak
 * event's current rewards. Empty slots are hidden. Filled slots show the reward's frame and are
 * centred on reward_1's position, using the spacing already set between reward_0 and reward_1.
 * HasProgress becomes true only if at least one slot is filled. Once the panel is on the stage, a
 * fixed character is loaded into render and forced into an animation.
 */
using System.Linq;
using Game.Characters.Animators;
using Game.DataTables;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips {
    public class WinStreakEventProgressPanel : EventProgressPanel {

        [Fast] public MovieClip reward_0;
        [Fast] public MovieClip reward_1;
        [Fast] public MovieClip reward_2;
        [Fast] public MovieClip cross_0;
        [Fast] public MovieClip cross_1;
        [Fast] public MovieClip cross_2;

        public WinStreakEventProgressPanel(WinStreakEvent winStreakEvent) {

            HasProgress = false;

            if (winStreakEvent != null) {
                // These positions are read before the loop, because the loop overwrites the X
                // values it measures.
                var reward_1_PosX = this.reward_1.X;
                var rewardElementOffset = this.reward_1.X - this.reward_0.X;
                var rewardCrossXOffset = this.cross_1.X - this.reward_1.X;

                // This handler is attached only for a non-null event. A null event leaves the
                // slots as they are and HasProgress false.
                AddedToStage += WinStreakEventProgressPanel_AddedToStage;
                this.textTitle.HtmlText = Root.Instance.Localization.FormatString(winStreakEvent.Title);

                var rewardList = winStreakEvent.Rewarding.GetCurrentProgressReward();
                var rewardElemList = new[] { this.reward_0, this.reward_1, this.reward_2 };
                var rewardCrossList = new[] { this.cross_0, this.cross_1, this.cross_2 };
                for (int i = 0; i < rewardElemList.Length; ++i) {
                    // ElementAtOrDefault gives null past the end of the list, so slots beyond the
                    // reward count are hidden. Rewards past the third are never shown.
                    var rewardData = rewardList.ElementAtOrDefault(i);
                    var rewardElem = rewardElemList[i];
                    var rewardCross = rewardCrossList[i];

                    if (rewardData == null)
                        rewardCross.Visible = rewardElem.Visible = false;
                    else {
                        rewardCross.Visible = rewardElem.Visible = true;

                        rewardElem.GotoAndStop(rewardData.Reward.Id);

                        // Centring with spacing d and x1 as reward_1's X: Count 3 gives x1-d, x1
                        // and x1+d. Count 2 gives x1-0.5d and x1+0.5d. Count 1 gives x1.
                        rewardElem.X = reward_1_PosX + ((1 - rewardList.Count) / 2.0f + i) * rewardElementOffset;
                        // Each cross keeps the same offset from its reward that cross_1 had from
                        // reward_1.
                        rewardCross.X = rewardElem.X + rewardCrossXOffset;

                        this.HasProgress = true;
                    }
                }
            }
        }
        
        private void WinStreakEventProgressPanel_AddedToStage(object sender, System.EventArgs e) {
            // Detaching makes the character load only on the first time the panel is added to the
            // stage.
            AddedToStage -= WinStreakEventProgressPanel_AddedToStage;

            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();
            var characterData = characterDataTable.Characters["C_Merlin"];

            // This load is synchronous, and the animation is forced on the returned object
            // straight away.
            var go = FlashTools.LoadCharacter(render, characterData);
            CharacterAnimationController animationController = go.GetComponent<CharacterAnimationController>();
            animationController.ForceAnimation("level_start_magic_pose_sad", 0, true, 0);
        }
    }
}
