/*
 * Runs a step-by-step hammer booster tutorial inside a level: StartStep and EndStep set up and
 * tear down each Step, and handlers on the EventManager, the hammer button and the level move it
 * along. The player waits for a stage transition, taps the hammer button, then hammers one marked
 * tile; dropping the hammer instead goes back to the tap step. After a second transition the
 * button is highlighted again and the level is played freely with an unlimited hammer. The real
 * hammer count, read in the first step, is written back when FreePlay ends or when the tutorial
 * stops after the hammer was made unlimited but before FreePlay.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game.Boosters;
using Game.Scripts;
using Game.Scripts.Events;
using static UserInterface.Screens.Narrative;
using UserInterface.Utils;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Tutorial = UserInterface.Tutorial;
using Game.Scripts.TapLogic;
using UserInterface.MovieClips;
using Game.LevelEnd;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Tutorials.ALT
{
    public class HammerTutorialALT : TutorialBase<HammerTutorialALT.Step>
    {
        public override string ID { get { return "HammerTutorial"; } }

        //REFERENCES
        private IngameHUDHammerButton btnHammer;
        /// <summary>
        /// Found through the IngameHUD menu on first use and cached. While the menu stack is null
        /// the result stays null, so the lookup runs again on the next access.
        /// </summary>
        private IngameHUDHammerButton BtnHammer
        {
            get
            {
                if (btnHammer == null)
                    btnHammer = Root.Instance.MenuStack?.GetMenuByType<UserInterface.Screens.IngameHUD>().btnHammer;
                return btnHammer;
            }
        }

        private readonly Ixtarex.Engine.Time waitAfterStageTransition = Time.FromSeconds(4.5f);
        private Game.Inventories.Inventory inventory;
        /// <summary>
        /// Fetched from the global components on first use and kept for later reads.
        /// </summary>
        private Game.Inventories.Inventory Inventory
        {
            get
            {
                if (inventory == null)
                {
                    inventory = Root.GetGlobalComponent<Game.Inventories.Inventory>();
                }
                return inventory;
            }
        }

        /// <summary>
        /// The player's own hammer count, taken before the button is made unlimited, so that it can
        /// be put back afterwards.
        /// </summary>
        private int initialHammerCount;
        /// <summary>
        /// Set in the first step and used by UseHammer to limit which tiles can be tapped.
        /// </summary>
        private FreeBlastTapLogic tapLogic;
        
        //ENUM
        public enum Step
        {
            /// <summary>
            /// OnStop compares steps with &lt; and &gt;, so changing the order of these members
            /// changes which steps restore the hammer count.
            /// </summary>
            WaitForStageTransition,
            ShowTapOnHammer,
            UseHammer,
            WaitForStageTransition2,            
            HighlightHammer,            
            FreePlay,
            LevelEndSequence,
            Finished,
        }

        /// <summary>
        /// Boosters start hidden and are not generated; FreePlay turns both back on.
        /// </summary>
        public HammerTutorialALT()
        {
            this.CanGenerateBoosters = false;
            HideBoostersAtStart = true;
        }

        /// <summary>
        /// Closing the level intro or the level cancels the tutorial; OnStop removes the same two
        /// handlers.
        /// </summary>
        protected override void OnStart()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelIntroClosed += CancelTutorial;
            eventManager.OnLevelClosed += CancelTutorial;
        }

        protected override void OnStop()
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnLevelIntroClosed -= CancelTutorial;
            eventManager.OnLevelClosed -= CancelTutorial;

            // A cancel before FreePlay puts the booster back here; FreePlay's end does it otherwise.
            if (CurrentStep > Step.WaitForStageTransition && CurrentStep < Step.FreePlay)
            {
                UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, false);
                UITutorialUtils.RestoreBooster(BoosterType.BoosterHammer, initialHammerCount);
            }
        }

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStageTransition:
                    PauseEnabled = false;
                    tapLogic = Root.GetGlobalComponent<FreeBlastTapLogic>();

                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;
                    // Read here, before ShowTapOnHammer makes the hammer unlimited, so the stored
                    // value is the real count.
                    initialHammerCount = Inventory.GetKeyValuePair("BoosterHammer").Value;


                    // The button can't be tapped during the transition; ShowTapOnHammer enables it
                    // again.
                    BtnHammer.MouseEnabled = false;
                    break;
                case Step.ShowTapOnHammer:
                    // The hammer is made unlimited so the tutorial works even when the player owns
                    // none.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, true);
                    var handLevelHammerMc = Tutorial.ShowTutorialHandOnMc(BtnHammer);
                    // Mirrors the hand and tilts it by 45 degrees; UseHammer sets up its hand the
                    // same way.
                    handLevelHammerMc.ScaleX = -1;
                    handLevelHammerMc.RotationZ = 45f;

                    BtnHammer.Visible = true;
                    BoostersEnabled = true;
                    BtnHammer.MouseEnabled = true;
                    // A tap on the button ends this step and starts UseHammer.
                    BtnHammer.TouchTap += GoToNextStep;
                    BtnHammer.Refresh();
                    var tutoSpeachBubble = Tutorial.ShowTutorialSpeechBubble("Tutorial.IngameBoosterTuto_1");
                    // Raises the bubble by 200 units.
                    tutoSpeachBubble.Y -= 200;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.T_1_CollectHammer_1
                    });

                    break;
                case Step.UseHammer:
                    Tutorial.DarkenCharacter();

                    var tilesInSafeArea = Root.GetGlobalComponent<Level>().TilesOnStageInSafeArea;
                    // Only tiles in the safe area that carry a TutorialAffectedTileComponent are
                    // used. The query is deferred and is run again by HighlightTiles, the HashSet
                    // and First.
                    var tutorialTiles = tilesInSafeArea.Where((t) => t.GetComponent<TutorialAffectedTileComponent>() != null);
                    Tutorial.HighlightTiles(tutorialTiles);
                    // Taps are limited to the highlighted tiles until EndStep sets the limit back
                    // to null.
                    tapLogic.LimitTapToTiles = new HashSet<Tile>(tutorialTiles);

                    // At least one marked tile must be on screen, since First throws on an empty
                    // sequence.
                    var tutorialTile = tutorialTiles.First();
                    // Draws a hole with radius 75 at the first marked tile, converting its world
                    // position to Root's local space. The sprite takes no pointer input, and the
                    // hand points at it.
                    var tileSprite = UITutorialUtils.CreateHoleSprite(Root.Instance.WorldToLocal(tutorialTile.GameObject.WorldPosition), 75f);
                    tileSprite.MouseEnabled = false;
                    Root.Instance.AddChild(tileSprite);

                    var hand = Tutorial.ShowTutorialHandOnMc(tileSprite, 0f, false, false);
                    hand.ScaleX = -1;
                    hand.RotationZ = 45f;

                    // Using the hammer moves on to WaitForStageTransition2. Dropping it sends the
                    // tutorial back to ShowTapOnHammer.
                    Root.GetGlobalComponent<EventManager>().UI_HammerTime += OnHammerTime;
                    Root.GetGlobalComponent<EventManager>().UI_OnHammerDeactivate += OnHammerDeactivate;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.T_1_CollectHammer_2
                    });

                    break;
                case Step.WaitForStageTransition2:
                    // The button is locked again while the next stage comes in.
                    BtnHammer.MouseEnabled = false;
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished += GoToNextStep;

                    break;
                case Step.HighlightHammer:
                    BtnHammer.MouseEnabled = true;
                    Tutorial.ShowTutorialHandOnMc(BtnHammer);

                    // Popup
                    var popup = Tutorial.ShowTutorialSpeechBubble(TextId: "Tutorial.HammerTuto_2_ALT");
                    popup.Y -= 200;

                    // Tapping the button here starts FreePlay, with the hammer still unlimited.
                    BtnHammer.TouchTap += GoToNextStep;

                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.T_2_CollectHammer_3
                    });

                    break;
                case Step.FreePlay:
                    // Undoes the constructor's limits and lets the game be paused again.
                    CanGenerateBoosters = true;
                    HideBoostersAtStart = false;
                    PauseEnabled = true;
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding += OnLevelEnding;
                    // During FreePlay a finished level goes to OnLevelFailed; in LevelEndSequence
                    // the same event moves to the next step instead.
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased += OnMovesPurchased;
                    break;
                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished += GoToNextStep;

                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStageTransition:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
                    break;
                case Step.ShowTapOnHammer:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    BtnHammer.TouchTap -= GoToNextStep;
                    BtnHammer.Refresh();
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Exit,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.T_1_CollectHammer_1
                    });

                    break;
                case Step.UseHammer:
                    Root.GetGlobalComponent<EventManager>().UI_HammerTime -= OnHammerTime;
                    Root.GetGlobalComponent<EventManager>().UI_OnHammerDeactivate -= OnHammerDeactivate;
                    Tutorial.HideTutorialHand();
                    Tutorial.RestoreHighlight();
                    Tutorial.RestoreCharacter();
                    tapLogic.LimitTapToTiles = null;
                    break;
                case Step.WaitForStageTransition2:
                    Root.GetGlobalComponent<EventManager>().OnStageTransitionFinished -= GoToNextStep;
                    break;
                case Step.HighlightHammer:
                    Tutorial.HideTutorialSpeechBubble();
                    Tutorial.HideTutorialHand();
                    BtnHammer.TouchTap -= GoToNextStep;
                    Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Exit,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.T_2_CollectHammer_3
                    });

                    break;
                case Step.FreePlay:
                    Root.GetGlobalComponent<GameLogic>().OnLevelEnding -= OnLevelEnding;
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= OnLevelFailed;
                    Root.GetGlobalComponent<EventManager>().OnMovesPurchased -= OnMovesPurchased;
                    // Ends the unlimited hammer and writes back the count stored in the first
                    // step.
                    UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, false);
                    UITutorialUtils.RestoreBooster(BoosterType.BoosterHammer, initialHammerCount);
                    break;
                case Step.LevelEndSequence:
                    Root.GetGlobalComponent<EventManager>().OnLevelFinished -= GoToNextStep;
                    break;
            }
        }

        /// <summary>
        /// Makes the hammer unlimited again after the player buys moves.
        /// </summary>
        private void OnMovesPurchased()
        {
            UITutorialUtils.SetBoosterInfinite(BoosterType.BoosterHammer, BtnHammer, true);
        }

        /// <summary>
        /// Logs that the tile step was left, then moves on to WaitForStageTransition2.
        /// </summary>
        private void OnHammerTime()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.Exit,
                tutorialProgress = GameTrackingComponent.TutorialProgress.T_1_CollectHammer_2
            });
            GoToNextStep();
        }

        /// <summary>
        /// Logs the action, then jumps back to ShowTapOnHammer. That step shows the hand and bubble
        /// again and makes the hammer unlimited again.
        /// </summary>
        private void OnHammerDeactivate()
        {
            Tracking.TutorialInteraction(new TutorialInteractionArgs
            {
                tutorialAction = GameTrackingComponent.TutorialAction.Act,
                tutorialProgress = GameTrackingComponent.TutorialProgress.T_1_CollectHammer_3
            });
            GoToStep(Step.ShowTapOnHammer);
        }

    }
}
