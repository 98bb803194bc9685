/*
 * Walks the player through the character skill shown on the level intro screen and then, if asked,
 * charges that skill when the level starts. For each step, StartStep shows hints and hooks a
 * handler that calls GoToNextStep, and EndStep hides the hints and unhooks it. Each step therefore
 * waits for one event: the speech bubble closing, a tap on a character, or the stage transition
 * finishing. ChargeSkill charges the skill only when the constructor flag is set, then advances to
 * Finished at once. Between OnStart and OnStop, closing the level intro or the level routes to
 * CancelTutorial.
 */
using Game;
using Game.Characters;
using Game.CharacterSkills;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

namespace UserInterface.Tutorials
{
    public class SkillTypeTutorial : TutorialBase<SkillTypeTutorial.Step>
    {
        public override string ID => "SkillTypeTutorial";

        public enum Step
        {
            /// <summary>
            /// Shows hand on skill and its explanation, waits for the explanation to close
            /// </summary>
            ShowSkillIcon = 0,

            /// <summary>
            /// Shows explanation that you can tap on character, waits for tap
            /// </summary>
            TapOnCharacter = 1,

            /// <summary>
            /// Continues game, waits for game to start
            /// </summary>
            AwaitStart = 2,

            /// <summary>
            /// Charges skill
            /// </summary>
            ChargeSkill = 3,

            Finished = 4
        }

        /// <summary>
        /// Looked up afresh on every access rather than cached.
        /// </summary>
        private LevelIntro LevelIntro { get { return Root.Instance.MenuStack?.GetMenuByType<LevelIntro>(); } }
        private CharacterSelector CharacterSelector { get { return Root.GetGlobalComponent<CharacterSelector>(); } }

        bool chargeSkillToMax;
        /// <summary>
        /// When chargeSkillToMax is true, the ChargeSkill step calls SkillCharge.ChargeSkill; when
        /// it is false, that step only advances.
        /// </summary>
        public SkillTypeTutorial(bool chargeSkillToMax)
        {
            this.chargeSkillToMax = chargeSkillToMax;
        }

        protected override void OnStart()
        {
            Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            em.OnLevelIntroClosed += new System.Action(CancelTutorial);

            em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            em.OnLevelClosed += new System.Action(CancelTutorial);
        }

        protected override void OnStop()
        {
            Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            em.OnLevelIntroClosed -= new System.Action(CancelTutorial);

            em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            em.OnLevelClosed -= new System.Action(CancelTutorial);
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.ShowSkillIcon:
                    // Points the hand at the skill icon on the level intro.
                    Tutorial.ShowTutorialHandOnMc(LevelIntro.level.iconSkill, 0, true, true, false);
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.CharacterSkillType_1", null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", false);

                    // The player closing the bubble advances to TapOnCharacter; EndStep unhooks
                    // this handler.
                    Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.TuToBuildUp00
                    });
                    break;

                case Step.TapOnCharacter:
                    MovieClip characterArea = LevelIntro.characterAreaMask;
                    Rectangle characterGlobalBounds = characterArea.GetBounds(Layers.TopLayer);
                    // The cover spans the character area plus 150 units above and below it, with
                    // the bounds measured in top-layer coordinates.
                    Tutorial.ShowCharacterSelectorCover(characterGlobalBounds.Top - 150, characterGlobalBounds.Bottom + 150, 128);

                    MovieClip hand = Tutorial.ShowTutorialHandOnMc(LevelIntro.characterAreaMask, 0, false, false);
                    // Moves the hand 50 units right and 150 up from where it was placed on the
                    // character area.
                    hand.X += 50;
                    hand.Y -= 150;

                    var wcpInteraction = GameApplication.Instance.GetSystem<InputManager>().WCP_GetInteractionType();
                    // On Windows Phone with either of these two interaction types, a separate text
                    // key is shown.
                    if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.WindowsPhone && (wcpInteraction == InputManager.WCPInteraction.TwoPersonJoin
                        || wcpInteraction == InputManager.WCPInteraction.MultipleParkingOne))
                    {
                        Tutorial.ShowTutorialSpeechBubble("Tutorial.CharacterSkillType_2_UWP");
                    }
                    else
                    {
                        Tutorial.ShowTutorialSpeechBubble("Tutorial.CharacterSkillType_2");
                    }

                    // Tapping a character advances to AwaitStart.
                    CharacterSelector.CharacterTap += GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.TuToBuildUp01
                    });
                    break;

                case Step.AwaitStart:
                    Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    // The first finished stage transition advances the step; EndStep removes the
                    // handler so later transitions are ignored.
                    em.OnStageTransitionFinished += GoToNextStep<Stage>;
                    break;

                case Step.ChargeSkill:
                    if (chargeSkillToMax)
                    {
                        SkillCharge.ChargeSkill();
                    }

                    // Advances immediately, so ChargeSkill passes to Finished within the same call
                    // whether or not the skill was charged, and EndStep needs no case for it.
                    GoToNextStep();

                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.ShowSkillIcon:
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    Tutorial.HideTutorialHand();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.TuToBuildUp00
                    });
                    break;

                case Step.TapOnCharacter:
                    // The tutorial hides this bubble itself, because the step ends on a character
                    // tap rather than on the bubble closing.
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    CharacterSelector.CharacterTap -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.TuToBuildUp01
                    });
                    break;

                case Step.AwaitStart:
                    Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    em.OnStageTransitionFinished -= GoToNextStep<Stage>;
                    break;
            }
        }
    }
}
