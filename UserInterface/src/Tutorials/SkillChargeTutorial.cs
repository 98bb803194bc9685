/*
 * Drives a scripted first use of the skill-charge booster during a level, as a state machine over
 * Step whose StartStep hooks HUD, menu and game events and whose EndStep unhooks them and hides
 * the hints. The real booster count is read once at WaitForStart. The booster is then made
 * infinite, and the count is written back when FreePlay ends or when the tutorial stops early. The
 * charge sequence runs twice. On the first pass (shouldUseSkill true) the player also fires the
 * skill from the in-game skill button; once that skill is totally over, the flow returns to
 * ShowTapOnSkillCharge with shouldUseSkill false, and activating the charge then leads straight to
 * FreePlay. Pausing and the other boosters stay locked until FreePlay.
 */
using Game;
using Game.Boosters;
using Game.CharacterSkills;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class SkillChargeTutorial : TutorialBase<SkillChargeTutorial.Step>
    {
        public override string ID => "SkillChargeTutorial";

        private IngameHUDSkillChargeButton btnSkillCharge;
        /// <summary>
        /// Cached after the first successful lookup; while the field is null, each get searches the
        /// menu stack again for the IngameHUD's skill-charge button.
        /// </summary>
        IngameHUDSkillChargeButton BtnSkillCharge
        {
            get
            {
                if (btnSkillCharge == null)
                {
                    btnSkillCharge = Root.Instance.MenuStack?.GetMenuByType<IngameHUD>().btnSkillCharge;
                }

                return btnSkillCharge;
            }
        }

        private Game.Inventories.Inventory inventory;
        /// <summary>
        /// Fetched from the global components on first use and cached from then on.
        /// </summary>
        private Game.Inventories.Inventory Inventory { get { return inventory ?? (inventory = Root.GetGlobalComponent<Game.Inventories.Inventory>()); } }

        private SkillChargeHelper skillChargeHelper;
        private IngameHUD ingameHUD;

        /// <summary>
        /// Booster count captured at WaitForStart, before the booster is made infinite, so
        /// RestoreBooster can put the player's own stock back.
        /// </summary>
        private int initialSkillChargeCount;
        /// <summary>
        /// True on the first pass through the charge sequence and false after OnSkillOverTotally
        /// sends the flow back for a second pass. It picks the tracking progress value and decides
        /// whether OnBtnSkillEnabled goes to ShowTapOnSkillUse or jumps to FreePlay.
        /// </summary>
        private bool shouldUseSkill;

        public enum Step
        {
            /// <summary>
            /// Waits start of level fully finished before start first step of tuto
            /// </summary>
            WaitForStart = 0,
            /// <summary>
            /// Shows hand tapping on skill charge, waits for its tap
            /// </summary>
            ShowTapOnSkillCharge = 1,
            /// <summary>
            /// Waits for skill charge dialog to show
            /// </summary>
            WaitForSkillChargeUse = 2,
            /// <summary>
            /// Shows hand and waits for skill to use
            /// </summary>
            WaitForSkillUse = 3,
            /// <summary>
            /// Shows hand on in-game skill button, waits for its tap
            /// </summary>
            ShowTapOnSkillUse = 4,
            /// <summary>
            /// Waits for end of skill
            /// </summary>
            WaitForSkillToBeOver = 5,
            /// <summary>
            /// Lets player play freely while watching for death screen and enables normal logic of the game
            /// </summary>
            FreePlay = 6,
            /// <summary>
            /// Waits for result of the level
            /// </summary>
            LevelEndSequence = 7,
            /// <summary>
            /// Last step of level, signalizes TutorialManager this tuto is done
            /// </summary>
            Finished = 8,
        }

        public SkillChargeTutorial()
        {
            // Booster generation stays off and boosters stay hidden until FreePlay turns both back
            // on.
            CanGenerateBoosters = false;
            HideBoostersAtStart = true;
        }

        protected override void OnStart()
        {
            // Closing the level intro or the level itself cancels the tutorial; OnStop removes the
            // same two handlers.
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

            // A cancel before FreePlay puts the booster back here; FreePlay's end does it otherwise.
            if (CurrentStep > Step.WaitForStart && CurrentStep < Step.FreePlay)
            {
                UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterSkillCharge, BtnSkillCharge, false);
                UITutorialUtils.RestoreBooster(BoosterType.BoosterSkillCharge, initialSkillChargeCount);
            }
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    // Pausing, booster enabling and the four other booster buttons are locked here
                    // and unlocked together in FreePlay.
                    PauseEnabled = false;

                    shouldUseSkill = true;

                    ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
                    ingameHUD.CanEnableBoosters = false;

                    ingameHUD.btnHammer.MouseEnabled = false;
                    ingameHUD.btnBoardRearrange.MouseEnabled = false;
                    ingameHUD.btnColumnClearer.MouseEnabled = false;
                    ingameHUD.btnRowClearer.MouseEnabled = false;

                    Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    // The step advances once the stage transition finishes; EndStep for
                    // WaitForStart removes this handler, so later transitions do not advance the
                    // tutorial again.
                    em.OnStageTransitionFinished += GoToNextStep<Stage>;

                    // Read before ShowTapOnSkillCharge makes the booster infinite. This step runs
                    // only once, so the second pass does not overwrite the saved count.
                    initialSkillChargeCount = Inventory.GetKeyValuePair("BoosterSkillCharge").Value;

                    // The button stays untappable until ShowTapOnSkillCharge points the hand at
                    // it.
                    BtnSkillCharge.MouseEnabled = false;

                    break;

                case Step.ShowTapOnSkillCharge:
                    // Stays infinite through both passes; FreePlay's EndStep or OnStop sets it
                    // back to false and restores initialSkillChargeCount.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterSkillCharge, BtnSkillCharge, true);

                    MovieClip hand = Tutorial.ShowTutorialHandOnMc(BtnSkillCharge);
                    // The hand is mirrored horizontally and tilted 45 degrees on the button.
                    hand.ScaleX = -1;
                    hand.RotationZ = 45;

                    BtnSkillCharge.Visible = true;
                    BoostersEnabled = true;

                    BtnSkillCharge.MouseEnabled = true;
                    // Tapping the charge button moves on to WaitForSkillChargeUse; EndStep removes
                    // this handler.
                    BtnSkillCharge.TouchTap += GoToNextStep<object, TouchEventArgs>;

                    BtnSkillCharge.Refresh();

                    Control speechBubble = Tutorial.ShowTutorialSpeechBubble("Tutorial.SkillChargeTuto_1");
                    // Raised 200 units above where ShowTutorialSpeechBubble placed it.
                    speechBubble.Y -= 200;


                    // The progress value tells the first pass (shouldUseSkill true) from the
                    // second pass, which is reached after the skill is totally over; EndStep
                    // reports the matching completion.
                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = shouldUseSkill ?
                                                    Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillCharge10Moves :
                                                    Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeNoMoveLeft
                    });
                    break;

                case Step.WaitForSkillChargeUse:
                    // The helper menu may already be open when this step starts. If not,
                    // WaitForMenu hands it over once it appears. Either way the reference is
                    // stored for WaitForSkillUse before advancing.
                    skillChargeHelper = Root.Instance.MenuStack.GetMenuByType<SkillChargeHelper>();
                    if (skillChargeHelper == null)
                    {
                        WaitForMenu<SkillChargeHelper>(
                            result =>
                            {
                                skillChargeHelper = result;
                                GoToNextStep();
                            }
                        );
                    }
                    else
                    {
                        GoToNextStep();
                    }
                    break;

                case Step.WaitForSkillUse:
                    Tutorial.ShowTutorialHandOnMc(skillChargeHelper.btnSkill, 0, true, false);

                    // Activation leads, through OnSkillChargeActivated and then OnBtnSkillEnabled,
                    // to the next step; deactivation sends the player back to
                    // ShowTapOnSkillCharge.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().UI_OnSkillChargeActivated += OnSkillChargeActivated;
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().UI_OnSkillChargeDeactivated += OnSkillChargeDeactivated;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeDialogShown
                    });
                    break;

                case Step.ShowTapOnSkillUse:
                    UIButton skillButton = null;
                    // IngameHUD.UseOriginalSkillDisplay decides which skill display is live;
                    // EndStep makes the same choice to find the button to unhook.
                    if (IngameHUD.UseOriginalSkillDisplay)
                    {
                        skillButton = ingameHUD.skillDisplayOriginal.btnSkill;
                    }
                    else
                    {
                        skillButton = ingameHUD.skillDisplay.btnSkill;
                    }
                    // Tapping the in-game skill button advances to WaitForSkillToBeOver.
                    skillButton.TouchTap += GoToNextStep<object, TouchEventArgs>;

                    Tutorial.ShowTutorialHandOnMc(skillButton, 0, true, false);
                    if (IngameHUD.UseOriginalSkillDisplay)
                    {
                        ingameHUD.skillDisplayOriginal.btnSkill = skillButton as IngameHUDSkillButtonOriginal;
                    }
                    else
                    {
                        ingameHUD.skillDisplay.btnSkill = skillButton as IngameHUDSkillButton;
                    }

                    // If the HUD leaves the stage during this step, the handler detaches the skill
                    // button and hides the hand.
                    ingameHUD.RemovedFromStage += ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeIngameHUDSkill
                    });
                    break;

                case Step.WaitForSkillToBeOver:
                    // When the skill is totally over, OnSkillOverTotally starts the second pass.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnSkillOverTotally += OnSkillOverTotally;
                    break;

                case Step.FreePlay:
                    // Undoes the restrictions set by the constructor and WaitForStart.
                    CanGenerateBoosters = true;
                    HideBoostersAtStart = false;
                    PauseEnabled = true;

                    ingameHUD.CanEnableBoosters = true;

                    ingameHUD.btnHammer.MouseEnabled = true;
                    ingameHUD.btnBoardRearrange.MouseEnabled = true;
                    ingameHUD.btnColumnClearer.MouseEnabled = true;
                    ingameHUD.btnRowClearer.MouseEnabled = true;

                    // Entering level sequence
                    Root.GetGlobalComponent<Game.Scripts.GameLogic>().OnLevelEnding += OnLevelEnding;

                    // Failed level sequence
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnLevelFinished += OnLevelFailed;

                    // Each purchase of moves during FreePlay makes the skill-charge booster
                    // infinite again.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnMovesPurchased += OnMovesPurchased;

                    break;
                case Step.LevelEndSequence:
                    // The next level finish advances to Finished.
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnLevelFinished += GoToNextStep<object, LevelFinishedEventArgs>;
                    break;
            }
        }

        /// <summary>
        /// Ends the first pass. With shouldUseSkill cleared, the next activation in
        /// OnBtnSkillEnabled jumps to FreePlay instead of ShowTapOnSkillUse, and the tracking
        /// events report the no-move-left progress.
        /// </summary>
        private void OnSkillOverTotally()
        {
            shouldUseSkill = false;
            GoToStep(Step.ShowTapOnSkillCharge);
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    em.OnStageTransitionFinished -= GoToNextStep<Stage>;

                    break;

                case Step.ShowTapOnSkillCharge:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();

                    // Only the tap handler is removed; the button stays enabled and the booster
                    // stays infinite for the rest of the sequence.
                    BtnSkillCharge.TouchTap -= GoToNextStep<object, TouchEventArgs>;

                    BtnSkillCharge.Refresh();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = shouldUseSkill ?
                                                    Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillCharge10Moves :
                                                    Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeNoMoveLeft
                    });
                    break;

                case Step.WaitForSkillUse:
                    Tutorial.HideTutorialHand();

                    em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    em.UI_OnSkillChargeActivated -= OnSkillChargeActivated;

                    em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
                    em.UI_OnSkillChargeDeactivated -= OnSkillChargeDeactivated;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeDialogShown
                    });
                    break;

                case Step.ShowTapOnSkillUse:
                    UIButton skillButton = null;
                    if (IngameHUD.UseOriginalSkillDisplay)
                    {
                        skillButton = ingameHUD.skillDisplayOriginal.btnSkill;
                    }
                    else
                    {
                        skillButton = ingameHUD.skillDisplay.btnSkill;
                    }
                    // Finds the button the same way StartStep did, so the same handler can be
                    // removed.
                    skillButton.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                    ingameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;
                    Tutorial.HideTutorialHand();

                    Tracking.TutorialInteraction(new TutorialInteractionArgs()
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.FirstUselessSkillChargeIngameHUDSkill
                    });
                    break;

                case Step.WaitForSkillToBeOver:
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnSkillOverTotally -= OnSkillOverTotally;

                    break;

                case Step.FreePlay:
                    Root.GetGlobalComponent<Game.Scripts.GameLogic>().OnLevelEnding -= OnLevelEnding;

                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnLevelFinished -= OnLevelFailed;

                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnMovesPurchased -= OnMovesPurchased;

                    // Ending FreePlay puts back the count recorded at WaitForStart.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterSkillCharge, BtnSkillCharge, false);
                    UITutorialUtils.RestoreBooster(BoosterType.BoosterSkillCharge, initialSkillChargeCount);
                    break;

                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<Game.Scripts.Events.EventManager>().OnLevelFinished -= GoToNextStep<object, LevelFinishedEventArgs>;

                    break;
            }
        }

        /// <summary>
        /// Runs when the HUD leaves the stage during ShowTapOnSkillUse. It unhooks itself first so
        /// it fires once, then detaches the non-original skill display's button from its parent and
        /// hides the hand.
        /// </summary>
        private void ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage(object sender, System.EventArgs e)
        {
            IngameHUD ingameHUD = sender as IngameHUD;
            ingameHUD.RemovedFromStage -= ShowArrowAndWaitForSkillUseIngameHUDRemovedFromStage;

            IngameHUDSkillButton skillButtonTemp = ingameHUD?.skillDisplay?.btnSkill;
            skillButtonTemp?.Parent?.RemoveChild(skillButtonTemp);

            // Hide hand etc. if it exists
            Tutorial.HideTutorialHand();
        }

        /// <summary>
        /// Reapplies the infinite flag on the skill-charge button after moves are bought.
        /// </summary>
        private void OnMovesPurchased()
        {
            UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterSkillCharge, BtnSkillCharge, true);
        }

        /// <summary>
        /// Unhooks itself on the first activation. Instead of advancing right away, it waits until
        /// the HUD's skill button reports itself enabled, on whichever display
        /// IngameHUD.UseOriginalSkillDisplay selects.
        /// </summary>
        private void OnSkillChargeActivated()
        {
            Game.Scripts.Events.EventManager em = Root.GetGlobalComponent<Game.Scripts.Events.EventManager>();
            em.UI_OnSkillChargeActivated -= OnSkillChargeActivated;

            Tutorial.HideTutorialHand();
            if (IngameHUD.UseOriginalSkillDisplay)
            {
                ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled += OnBtnSkillEnabled;
            }
            else
            {
                ingameHUD.skillDisplay.OnBtnSkillEnabled += OnBtnSkillEnabled;
            }
        }
        /// <summary>
        /// Looks the HUD up again before unhooking. With shouldUseSkill true it moves from
        /// WaitForSkillUse to ShowTapOnSkillUse; on the second pass it jumps to FreePlay, skipping
        /// ShowTapOnSkillUse and WaitForSkillToBeOver.
        /// </summary>
        private void OnBtnSkillEnabled()
        {
            ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
            if (IngameHUD.UseOriginalSkillDisplay)
            {
                ingameHUD.skillDisplayOriginal.OnBtnSkillEnabled -= OnBtnSkillEnabled;
            }
            else
            {
                ingameHUD.skillDisplay.OnBtnSkillEnabled -= OnBtnSkillEnabled;
            }

            if (shouldUseSkill)
            {
                GoToNextStep();
            }
            else
            {
                GoToStep(Step.FreePlay);
            }
        }

        /// <summary>
        /// Closing the charge without using it restarts from ShowTapOnSkillCharge, leaving
        /// shouldUseSkill as it was, so the same pass repeats.
        /// </summary>
        private void OnSkillChargeDeactivated()
        {
            Tutorial.HideTutorialHand();

            GoToStep(Step.ShowTapOnSkillCharge);
        }
    }
}
