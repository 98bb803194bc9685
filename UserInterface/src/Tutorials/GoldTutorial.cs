/*
 * Walks the player through gold on the level-completed menu. It points at the bonus gold reward,
 * lets the gold flyer animation play under a cover, then points at the top bar and leaves the
 * level when that last step ends. StartStep sets up each step's hand, speech bubble and advancing
 * handler, and EndStep removes them and logs a close event. Both read the LevelCompleted menu
 * fresh from the menu stack on every access. The nested Condition decides when the tutorial may
 * start: it is armed by a level intro loaded with exactly three levels completed, then fulfilled
 * when a rewards animation finishes.
 */
using Game;
using Game.Components;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Tracking.DataClasses;
using Game.Tutorials;

using Ixtarex.Aspects;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

using UserInterface.MovieClips;
using UserInterface.Utils;
using Point = Ixtarex.Engine.UI.Flash.Geom.Point;

namespace UserInterface.Tutorials
{
    public class GoldTutorial : TutorialBase<GoldTutorial.Step>
    {
        private readonly TutorialABTestVersion version;

        override public string ID { get { return "GoldTutorial"; } }

        /// <summary>
        /// Expression-bodied, so every access looks the menu up again; it is null whenever no
        /// LevelCompleted menu is on the stack, which both step methods check first.
        /// </summary>
        private LevelCompleted LevelCompleted =>
            Root.Instance.MenuStack.GetMenuByType<LevelCompleted>();

        private IngameHUD IngameHUD =>
            Root.Instance.MenuStack.GetMenuByType<IngameHUD>();

        public GoldTutorial(TutorialABTestVersion version)
        {
            this.version = version;
            IsLevelEndSequenceSkippable = false;
        }

        public override void OnAppFocusLost()
        {
            // Losing app focus at any step jumps straight to Finished rather than resuming later.
            GoToStep(Step.Finished);
        }

        /// <summary>
        /// Switches on CurrentStep rather than the step argument. Without the level-completed menu
        /// there is nothing to point at, so the tutorial ends at once.
        /// </summary>
        protected override void StartStep(Step step)
        {
            if (LevelCompleted == null)
            {
                GoToStep(Step.Finished);
                return;
            }

            switch (CurrentStep)
            {
                case Step.ShowGoldReward:
                    Tutorial.ShowCover();

                    // The hand and bubble appear one second after the cover, and the bubble-hide
                    // handler is added only inside this callback. If the step has been left before
                    // it fires, the callback does nothing.
                    Tween.DelayedCall(1000,
                        delegate {
                            if (CurrentStep != Step.ShowGoldReward)
                            {
                                return;
                            }

                            Tutorial.ShowTutorialHandOnMc(LevelCompleted.levelCompletedBonusGold);

                            Tutorial.ShowTutorialSpeechBubble(
                                "Tutorial.GoldTuto_1",
                                alignPosition: VerticalAnchor.Bottom);


                            Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                        });

                    // The popup-open event is logged as soon as the step starts, a second before
                    // the delayed bubble actually appears.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.PopupOpen,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_bonus_gold_stars});
                    break;

                case Step.WaitForGoldFlyerAnim:
                    // The cover stays up while the gold flies.
                    Tutorial.ShowCover();
                    // The handler is attached before StartFlyerAnims, so a completion raised
                    // during that call still advances the tutorial.
                    LevelCompleted.OnFlyerAnimationCompleted += GoToNextStep;
                    LevelCompleted.StartFlyerAnims(null, null, true);
                    break;

                case Step.ShowGoldTopBar:
                    // The hand is first placed on the top bar clip and then shifted 30 on X and 50
                    // on Y from that spot.
                    MovieClip hand = Tutorial.ShowTutorialHandOnMc(Topbar.Instance.topbarSC);
                    hand.X += 30;
                    hand.Y += 50;
                    Tutorial.ShowTutorialSpeechBubble(
                        "Tutorial.GoldTuto_2",
                        alignPosition: VerticalAnchor.Hide);

                    // Dismissing this bubble moves the tutorial on from its last visible step.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.PopupOpen,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_gold_menu});
                    break;
            }
        }

        /// <summary>
        /// Returns at once when the level-completed menu is missing; otherwise it undoes the
        /// current step's setup, again switching on CurrentStep.
        /// </summary>
        protected override void EndStep(Step step)
        {
            if (LevelCompleted == null)
            {
                return;
            }

            switch (CurrentStep)
            {
                case Step.ShowGoldReward:
                    // If the step ends before the delayed callback has run, the handler was never
                    // added and the -= below removes nothing.
                    Tutorial.HideTutorialHand();
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.Close,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_bonus_gold_stars});
                    break;

                case Step.WaitForGoldFlyerAnim:
                    LevelCompleted.OnFlyerAnimationCompleted -= GoToNextStep;
                    break;

                case Step.ShowGoldTopBar:
                    Tutorial.HideTutorialHand();

                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;

                    // Leaving the level is tied to the end of the top-bar step. It therefore also
                    // runs when focus loss jumps to Finished from this step.
                    LevelCompleted.LeaveGame();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.Close,
                        tutorialProgress  = Game.Tracking.GameTrackingComponent.TutorialProgress.tutorial_gold_menu});

                    break;
            }
        }

        /// <summary>
        /// Finished has no case in either switch, so entering it sets up nothing.
        /// </summary>
        public enum Step
        {
            ShowGoldReward,
            WaitForGoldFlyerAnim,
            ShowGoldTopBar,

            Finished
        }

        public class Condition : TutorialCondition
        {
            /// <summary>
            /// Set only when a level intro loads with exactly three levels completed, and never
            /// cleared here. Every later finished rewards animation calls Fulfilled for as long as
            /// the events stay registered.
            /// </summary>
            private bool canExecute;

            /// <summary>
            /// UnregisterEvents removes exactly the two handlers added here.
            /// </summary>
            protected override void RegisterEvents()
            {
                var eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnLevelIntroLoaded += OnLevelIntroLoaded;
                eventManager.OnShowRewardsAnimationCompleted += OnShowRewardsAnimationCompleted;
            }

            protected override void UnregisterEvents()
            {
                var eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnLevelIntroLoaded -= OnLevelIntroLoaded;
                eventManager.OnShowRewardsAnimationCompleted -= OnShowRewardsAnimationCompleted;
            }

            private void OnShowRewardsAnimationCompleted()
            {
                if (canExecute)
                {
                    Fulfilled();
                }
            }

            /// <summary>
            /// Example: LevelsCompleted of 3 turns on gold for the tutorial manager and arms the
            /// condition; 2 or 4 changes nothing, and leaves an earlier armed state as it was.
            /// </summary>
            void OnLevelIntroLoaded(string levelId)
            {
                if (Root.GetGlobalComponent<PlayerSave>().LevelsCompleted == 3)
                {
                    Game.Tutorials.TutorialManager tutorialManager = Root.GetGlobalComponent<Game.Tutorials.TutorialManager>();
                    tutorialManager.IsGoldEnabledAfterLevel = true;
                    canExecute = true;
                }
            }
        }
    }
}
