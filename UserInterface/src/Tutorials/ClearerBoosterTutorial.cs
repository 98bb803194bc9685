/*
 * Runs a guided tutorial for a clearing booster inside a level. It waits for the stage transition,
 * points the player at the booster button, and limits taps to one highlighted tile until the
 * booster activates. It then waits for the clearing animation, shows a reminder bubble, and hands
 * back normal play until the level ends. Each step subscribes its advancing handlers in StartStep
 * and removes them in the matching EndStep case, so a step's hooks live only while it is current.
 * During the guided steps the booster is made infinite and the other HUD boosters are disabled.
 * Subclasses supply the button, the booster type, the activation hooks and the tracking values.
 */
using Game.Boosters;
using Game.Inventories;
using Game.LevelEnd;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Stage = Game.Scripts.Stages.Stage;
using Ixtarex.Engine.UI.Layout;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UserInterface.MovieClips;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;

namespace UserInterface.Tutorials
{
    public class ClearerBoosterTutorial : TutorialBase<ClearerBoosterTutorial.Step>
    {
        /// <summary>
        /// The order of these values matters, because OnStop compares steps with &lt; and &gt;;
        /// reordering them changes which cancels put the booster count back.
        /// </summary>
        public enum Step
        {
            WaitForStart,
            ShowTapOnBooster,
            ShowTapOnBalls,
            WaitBoosterAnimationToEnd,
            ShowBoosterReminder,
            FreePlay,
            LevelEndSequence,
            Finished,
        }

        /// <summary>
        /// Fetched in WaitForStart and used again in FreePlay to re-enable the buttons, so FreePlay
        /// relies on WaitForStart having run first.
        /// </summary>
        private IngameHUD ingameHUD;
        /// <summary>
        /// Read in WaitForStart, before ShowTapOnBooster makes the booster infinite, so the restore
        /// puts back the player's real stock.
        /// </summary>
        private int initialBoosterCount;
        private FreeBlastTapLogic tapLogic;
        private Inventory inventory;
        /// <summary>
        /// Closure over the overlay created in ShowTapOnBalls; it stays null at other times, so the
        /// EndStep call through ?.Invoke does nothing when no overlay exists.
        /// </summary>
        private System.Action removeHoleSprite;

        public override string ID => string.Empty;
        /// <summary>
        /// This class gives it no setter or initializer, so it is null unless a subclass overrides
        /// it; every step touching the button depends on that override.
        /// </summary>
        public virtual ButtonActivateBooster BtnBooster { get; }

        /// <summary>
        /// Also feeds the inventory key and the speech bubble text keys, e.g. "Tutorial.{0}Tuto_1"
        /// with the type's name in place of {0}.
        /// </summary>
        public virtual BoosterType BoosterType { get; }

        /// <summary>
        /// Looked up lazily on first use and cached afterwards.
        /// </summary>
        private Inventory Inventory => inventory ?? (inventory = Root.GetGlobalComponent<Inventory>());

        /// <summary>
        /// Booster generation and booster display start switched off; FreePlay's StartStep switches
        /// both back on.
        /// </summary>
        public ClearerBoosterTutorial()
        {
            CanGenerateBoosters = false;
            HideBoostersAtStart = true;
        }

        protected override void OnStart()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            // Closing the level intro or the level itself cancels the tutorial, and OnStop removes
            // both subscriptions.
            eventManager.OnLevelIntroClosed += CancelTutorial;

            eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelIntroClosed -= CancelTutorial;

            eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelClosed -= CancelTutorial;

            // A cancel before FreePlay puts the booster back here; FreePlay's end does it otherwise.
            if (CurrentStep > Step.WaitForStart && CurrentStep < Step.FreePlay)
            {
                // For example, a cancel during ShowTapOnBalls passes both checks and restores the
                // count. A cancel during WaitForStart does not, because the booster was not yet
                // made infinite then.
                UITutorialUtils.SetBoosterInfinite(BoosterType, BtnBooster, false);
                UITutorialUtils.RestoreBooster(BoosterType, initialBoosterCount);
            }
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    {
                        // Pause stays off through all guided steps until FreePlay.
                        PauseEnabled = false;

                        tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();

                        ingameHUD = Root.Instance.MenuStack.GetMenuByType<IngameHUD>();
                        // The other booster buttons are locked so the player can only use the
                        // booster this tutorial teaches.
                        ingameHUD.CanEnableBoosters = false;
                        ingameHUD.btnHammer.MouseEnabled = false;
                        ingameHUD.btnSkillCharge.MouseEnabled = false;
                        ingameHUD.btnBoardRearrange.MouseEnabled = false;
                        ingameHUD.btnColumnClearer.MouseEnabled = false;
                        ingameHUD.btnRowClearer.MouseEnabled = false;

                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        // The generic GoToNextStep overload adapts the event's Stage argument.
                        // EndStep removes the same method group, so the unsubscribe matches.
                        eventManager.OnStageTransitionFinished += GoToNextStep<Stage>;

                        // The inventory is keyed by the booster type's name.
                        initialBoosterCount = Inventory.GetKeyValuePair(BoosterType.ToString()).Value;
                        // The button stays inert until ShowTapOnBooster enables it.
                        BtnBooster.MouseEnabled = false;
                        break;
                    }

                case Step.ShowTapOnBooster:
                    {
                        // Made infinite so the tap works even when the player owns none of this
                        // booster.
                        UITutorialUtils.SetBoosterInfinite(BoosterType, BtnBooster, true);
                        MovieClip tutorialHand = Tutorial.ShowTutorialHandOnMc(BtnBooster, 0f, true, true, true, null, false);
                        // Mirrors the hand horizontally and tilts it 45 degrees.
                        tutorialHand.ScaleX = -1;
                        tutorialHand.RotationZ = 45;
                        BtnBooster.Visible = true;

                        BoostersEnabled = true;
                        BtnBooster.MouseEnabled = true;
                        // Tapping the button moves to ShowTapOnBalls; EndStep detaches this
                        // handler.
                        BtnBooster.TouchTap += GoToNextStep<object, TouchEventArgs>;
                        BtnBooster.Refresh();

                        Control tutorialSpeechBubble = Tutorial.ShowTutorialSpeechBubble(string.Format("Tutorial.{0}Tuto_1", BoosterType), null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", true, BubbleArrowPosition.none, false, "", null);
                        // Raises the bubble 200 units above its bottom anchor.
                        tutorialSpeechBubble.Y -= 200f;

                        Tracking.TutorialInteraction(new TutorialInteractionArgs()
                        {
                            tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                            tutorialProgress = GetTapOnButtonTrackingProgress()
                        });
                        break;
                    }

                case Step.ShowTapOnBalls:
                    {
                        Tutorial.DarkenCharacter();

                        // Only tiles carrying TutorialAffectedTileComponent in the safe area
                        // qualify. First() below throws if there are none, so the level must place
                        // at least one.
                        IEnumerable<Tile> tilesToHightlight = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea.Where(t => t.GetComponent<TutorialAffectedTileComponent>() != null);
                        Tutorial.HighlightTiles(tilesToHightlight);

                        Tile firstTile = tilesToHightlight.First();
                        // Only the first marked tile accepts taps; EndStep resets the limit to
                        // null.
                        tapLogic.LimitTapToTiles = new HashSet<Tile> { firstTile };

                        // Converts the tile's world position into Root's local space so the
                        // overlay's cut-out sits over the tile, with a 75-unit radius.
                        var tilePos = Root.Instance.WorldToLocal(firstTile.GameObject.WorldPosition);
                        float holeRadius = 75f;
                        var holeSprite = UITutorialUtils.CreateHoleSprite(tilePos, holeRadius);
                        // Mouse input is turned off so the overlay itself does not take the tap.
                        holeSprite.MouseEnabled = false;

                        Root.Instance.AddChild(holeSprite);
                        removeHoleSprite = () => Root.Instance.RemoveChild(holeSprite);

                        MovieClip tutorialHand = Tutorial.ShowTutorialHandOnMc(holeSprite, 0f, false, false, true, null, false);

                        // Hook for subclasses; the matching unregister runs in EndStep.
                        RegisterOnActivationEvents();

                        Tracking.TutorialInteraction(new TutorialInteractionArgs()
                        {
                            tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                            tutorialProgress = GetActivationTrackingProgress()
                        });
                        break;
                    }

                case Step.WaitBoosterAnimationToEnd:
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        // The end of the clearing animation moves to ShowBoosterReminder.
                        eventManager.UI_OnClearingBoosterAnimationFinished += GoToNextStep;
                        break;
                    }

                case Step.ShowBoosterReminder:
                    {
                        MovieClip tutorialHand = Tutorial.ShowTutorialHandOnMc(BtnBooster, 0f, true, true, false, null, false);
                        // The hand is created but kept hidden; only the bubble shows.
                        tutorialHand.Visible = false;

                        Control tutorialSpeechBubble = Tutorial.ShowTutorialSpeechBubble(string.Format("Tutorial.{0}Tuto_2", BoosterType), null, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Hidden, "idle", false, BubbleArrowPosition.none, false, "", null);
                        tutorialSpeechBubble.Y -= 200f;

                        // Dismissing the bubble advances to FreePlay.
                        Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;

                        Tracking.TutorialInteraction(new TutorialInteractionArgs()
                        {
                            tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                            tutorialProgress = GetReminderTrackingProgress()
                        });
                        break;
                    }

                case Step.FreePlay:
                    {
                        // Undoes the restrictions set in the constructor and in WaitForStart.
                        CanGenerateBoosters = true;
                        HideBoostersAtStart = false;
                        PauseEnabled = true;

                        ingameHUD.CanEnableBoosters = true;
                        ingameHUD.btnHammer.MouseEnabled = true;
                        ingameHUD.btnSkillCharge.MouseEnabled = true;
                        ingameHUD.btnBoardRearrange.MouseEnabled = true;
                        ingameHUD.btnColumnClearer.MouseEnabled = true;
                        ingameHUD.btnRowClearer.MouseEnabled = true;

                        // These level-end and purchase handlers stay attached only for FreePlay;
                        // EndStep removes all three.
                        Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;

                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnLevelFinished += OnLevelFailed;

                        eventManager = Root.GetGlobalComponent<EventManager>();
                        // Buying extra moves makes the booster infinite again.
                        eventManager.OnMovesPurchased += OnMovesPurchased;
                        break;
                    }

                case Step.LevelEndSequence:
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        // The level finishing moves to Finished.
                        eventManager.OnLevelFinished += GoToNextStep<object, LevelFinishedEventArgs>;
                        break;
                    }
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnStageTransitionFinished -= GoToNextStep<Stage>;
                        break;
                    }

                case Step.ShowTapOnBooster:
                    {
                        Tutorial.HideTutorialSpeechBubble();
                        Tutorial.HideTutorialHand();

                        BtnBooster.TouchTap -= GoToNextStep<object, TouchEventArgs>;
                        // Refresh is called again after detaching the handler, mirroring the call
                        // in StartStep.
                        BtnBooster.Refresh();


                        Tracking.TutorialInteraction(new TutorialInteractionArgs()
                        {
                            tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                            tutorialProgress = GetTapOnButtonTrackingProgress()
                        });
                        break;
                    }

                case Step.ShowTapOnBalls:
                    {
                        UnregisterOnActivationEvents();

                        Tutorial.HideTutorialHand();
                        removeHoleSprite?.Invoke();
                        removeHoleSprite = null;
                        // Undoes the highlight and the darkening applied when the step started.
                        Tutorial.RestoreHighlight();
                        Tutorial.RestoreCharacter();

                        // Null lifts the tap restriction for normal play.
                        tapLogic.LimitTapToTiles = null;
                        break;
                    }

                case Step.WaitBoosterAnimationToEnd:
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.UI_OnClearingBoosterAnimationFinished -= GoToNextStep;
                        break;
                    }

                case Step.ShowBoosterReminder:
                    {
                        Tutorial.HideTutorialHand();
                        Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;

                        Tracking.TutorialInteraction(new TutorialInteractionArgs()
                        {
                            tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                            tutorialProgress = GetReminderTrackingProgress()
                        });
                        break;
                    }

                case Step.FreePlay:
                    {
                        Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;

                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnLevelFinished -= OnLevelFailed;

                        eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnMovesPurchased -= OnMovesPurchased;

                        UITutorialUtils.SetBoosterInfinite(BoosterType, BtnBooster, false);
                        // Sets the booster back from infinite to the count stored in WaitForStart.
                        UITutorialUtils.RestoreBooster(BoosterType, initialBoosterCount);
                        break;
                    }

                case Step.LevelEndSequence:
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnLevelFinished -= GoToNextStep<object, LevelFinishedEventArgs>;
                        break;
                    }
            }
        }
        /// <summary>
        /// Records the activation step as completed, then advances to WaitBoosterAnimationToEnd.
        /// </summary>
        protected void OnActivationTime()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs()
            {
                tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                tutorialProgress = GetActivationTrackingProgress()
            });

            GoToNextStep();
        }

        /// <summary>
        /// Records a custom interaction and jumps back to ShowTapOnBooster instead of advancing, so
        /// the player must tap the button again.
        /// </summary>
        protected void OnDeactivationTime()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs()
            {
                tutorialAction = GameTrackingComponent.TutorialAction.CustomTutorialInteraction,
                tutorialProgress = GetActivationTrackingProgress()
            });

            GoToStep(Step.ShowTapOnBooster);
        }

        /// <summary>
        /// Keeps the booster infinite after a moves purchase during FreePlay.
        /// </summary>
        private void OnMovesPurchased()
        {
            UITutorialUtils.SetBoosterInfinite(BoosterType, BtnBooster, true);
        }

        /// <summary>
        /// Empty in this class; it runs when ShowTapOnBalls starts, so an override is where a
        /// subclass attaches its activation handlers.
        /// </summary>
        protected virtual void RegisterOnActivationEvents()
        {
        }

        /// <summary>
        /// Empty in this class; it runs when ShowTapOnBalls ends, matching
        /// RegisterOnActivationEvents.
        /// </summary>
        protected virtual void UnregisterOnActivationEvents()
        {
        }

        /// <summary>
        /// These three values are sent with the tracking calls for each step; NONE unless a
        /// subclass overrides them.
        /// </summary>
        protected virtual GameTrackingComponent.TutorialProgress GetTapOnButtonTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.NONE;
        }

        protected virtual GameTrackingComponent.TutorialProgress GetActivationTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.NONE;
        }

        protected virtual GameTrackingComponent.TutorialProgress GetReminderTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.NONE;
        }
    }
}
