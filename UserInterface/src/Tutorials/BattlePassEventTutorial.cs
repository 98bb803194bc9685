/*
 * Runs a step-by-step battle pass tutorial. The nested Condition listens to EventManager events,
 * and when a pass is unlocked and its tutorial is not finished, it writes the event name, pass
 * type and whether rewards wait into the static fields and fires Fulfilled. StartStep reads those
 * statics, then either jumps with GoToStep or GoToNextStep, or hooks GoToNextStep to a UI event;
 * EndStep unhooks the same handler and reports tracking progress. With rewards waiting it points
 * at the main menu button, waits for the battle pass screen to open and scroll, and points at the
 * first claim button; without them it pushes an info screen. A DLC popup during the button step,
 * or going offline while a PASS waits for closing, turns the flow aside.
 */
using Game.Components;
using Game.Online;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Game.Tutorials;
using Manhattan;
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Scripts;
using Game.Scripts.Events;
using UserInterface.MovieClips;
using UserInterface.Screens;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Layout;
using static Game.SideProgress.SideProgressNarrative;

namespace UserInterface.Tutorials
{
    public class BattlePassEventTutorial : TutorialBase<BattlePassEventTutorial.Step>
    {
        /// <summary>
        /// Shared with Condition: MayFulfill writes these three before the tutorial starts, and
        /// StartStep reads them, so they hold whatever the last check left.
        /// </summary>
        internal static BattlePassType battlePassType;
        internal static bool hasAnyUnclaimedRewards = false;
        internal static string eventID;

        public override string ID => "BattlePassEventTutorial";

        private EventManager eventManager;
        private MainMenu mainMenu;
        private EventMain eventMenu;
        private BattlePass battlePassMenu;
        private BattlePassTier firstRewardTier;
        private Components.UIButton buttonToClaim;
        private DownloadContent dlcPopup;
        private InputBlockScope inputBlock = null;

        /// <summary>
        /// Half-second delay given to WaitForSomeAction in the WaitForButton step.
        /// </summary>
        private readonly Ixtarex.Engine.Time waitButton = Ixtarex.Engine.Time.FromSeconds(0.5f);

        /// <summary>
        /// Watches connection changes for the tutorial's whole run so that going offline during
        /// WaitForClosing can cancel it; OnStop removes the same handler, and both skip when no
        /// online component exists.
        /// </summary>
        protected override void OnStart()
        {
            EasyOnlineComponent online = Root.GetGlobalComponent<EasyOnlineComponent>();
            if (online != null)
            {
                online.OnConnectionStatusChanged += EasyOnline_OnConnectionStatusChanged;
            }
        }

        protected override void OnStop()
        {
            EasyOnlineComponent online = Root.GetGlobalComponent<EasyOnlineComponent>();
            if (online != null)
            {
                online.OnConnectionStatusChanged -= EasyOnline_OnConnectionStatusChanged;
            }
        }

        /// <summary>
        /// Every case either moves on directly or subscribes GoToNextStep to a UI event, and the
        /// matching EndStep case removes that subscription, so the two switches must be changed
        /// together.
        /// </summary>
        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForStart:
                    this.eventManager = Root.GetGlobalComponent<EventManager>();
                    // Copies the event name that Condition.MayFulfill stored, so the finished
                    // state is tied to this event.
                    EventID = eventID;

                    // Unclaimed rewards
                    if (hasAnyUnclaimedRewards)
                    {
                        //Hack to don't trigger TLE narrative for start of tutorial
                        SideProgressNarrative.CanProgressTLENarrativeOffline = true;

                        //Check if battle pass icon is visible over the Main Menu
                        Screens.MainMenu stackedMainMenu = Root.Instance.MenuStack.Top as Screens.MainMenu;
                        // If the main menu is already on top, the button wait is skipped and the
                        // hand is shown at once; otherwise the callback's GoToNextStep lands on
                        // WaitForEventButton, the member after WaitForStart.
                        if (stackedMainMenu != null)
                        {
                            mainMenu = stackedMainMenu;
                            GoToStep(Step.ShowTapOnEventButton);
                        }
                        else
                        {
                            WaitForMenu<Screens.MainMenu>(result =>
                            {
                                mainMenu = result;
                                GoToNextStep();
                            });
                        }
                    }
                    else
                    {
                        // No rewards to claim, so the main menu button steps are skipped.
                        GoToStep(Step.WaitForOpeningEvent);
                    }
                    break;
                case Step.WaitForEventButton:
                    // Waits until BattlePassButtonShown becomes true before showing the hand; this
                    // is also where the flow resumes after a DLC popup closes.
                    WaitForProperty(mainMenu, nameof(mainMenu.BattlePassButtonShown), true, GoToNextStep);
                    break;
                case Step.ShowTapOnEventButton:
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // If tapping the button brings up a DLC popup, DLCPopupShown takes over this
                    // step instead of the tap handler.
                    eventManager.UI_ShowDLCPopup += DLCPopupShown;

                    // A hidden button cancels the whole tutorial rather than waiting for it to
                    // appear.
                    if (mainMenu.btnBattlePass.Visible)
                    {
                        Tutorial.ShowTutorialHandOnMc(mainMenu.btnBattlePass);
                        mainMenu.btnBattlePass.TouchTap += GoToNextStep;
                    }
                    else
                    {
                        CancelTutorial();
                    }
                    break;
                case Step.WaitForOpeningEvent:
                    // PASS waits for the EventMain screen, then goes to ShowJoiningMessage with
                    // rewards or ShowInformation without. PROGRESSION has no event screen and
                    // jumps straight to WaitForOpeningBattlePass or ShowInformation.
                    if (battlePassType == BattlePassType.PASS)
                    {
                        WaitForMenu<EventMain>(result =>
                        {
                            eventMenu = (EventMain)result;

                            if (hasAnyUnclaimedRewards)
                            {
                                GoToNextStep();
                            }
                            else
                            {
                                GoToStep(Step.ShowInformation);
                            }
                        });
                    }
                    else if (battlePassType == BattlePassType.PROGRESSION)
                    {
                        if (hasAnyUnclaimedRewards)
                        {
                            GoToStep(Step.WaitForOpeningBattlePass);
                        }
                        else
                        {
                            GoToStep(Step.ShowInformation);
                        }
                    }
                    break;
                case Step.ShowJoiningMessage:
                    // The tap on the header check button leads to WaitForOpeningBattlePass.
                    Tutorial.ShowTutorialHandOnMc(eventMenu.header.btnCheck);
                    Tutorial.ShowTutorialSpeechBubble("Tutorial.SBTutorial_1");
                    eventMenu.header.btnCheck.TouchTap += GoToNextStep;
                    break;
                case Step.WaitForOpeningBattlePass:
                    // Input stays blocked from here until ShowTapOnReward or DLCPopupShown
                    // disposes the scope, covering the screen opening and the scripted scroll.
                    inputBlock = FlashTools.BlockInput(this);
                    eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnBattlePassScreenOpened += GoToNextStep;
                    break;
                case Step.WaitForScrolling:
                    // Looked up from the menu stack because the opened event carries no reference
                    // to the screen.
                    battlePassMenu = Root.Instance.MenuStack.GetMenuByType<BattlePass>();
                    battlePassMenu.TutorialScrollingFinished += GoToNextStep;
                    break;
                case Step.WaitForButton:
                    // This case makes no transition itself; the move to ShowTapOnReward is left to
                    // the WaitForSomeAction coroutine started with waitButton.
                    Root.Instance.UIComponents.AddComponent<Coroutine>(WaitForSomeAction(waitButton));
                    break;
                case Step.ShowTapOnReward:
                    // Releases the input block taken in WaitForOpeningBattlePass so the player can
                    // tap the claim button.
                    inputBlock?.Dispose();
                    inputBlock = null;

                    BattlePassDataProvider dataProvider = Root.GetGlobalComponent<BattlePassDataProvider>();
                    Reward nextReward = dataProvider.GetFirstUnclaimedReward();
                    if (nextReward != null)
                    {
                        // The reward's Order doubles as the data index in the scrolling list, and
                        // its type picks the lane. For example, a FreeReward with Order 3 gives
                        // the tier at data index 3 and its rewardFree.btnClaim.
                        int itemIndex = nextReward.Order;
                        firstRewardTier = battlePassMenu.scrollingList.GetItemByDataIndex(itemIndex) as BattlePassTier;
                        buttonToClaim = nextReward is FreeReward ? firstRewardTier.rewardFree.btnClaim : firstRewardTier.rewardPass.btnClaim;
                        // With a hidden button, or with no reward at all, the step passes on
                        // without a tap, and EndStep still tracks the reward tap.
                        if (buttonToClaim.Visible)
                        {
                            Tutorial.ShowTutorialHandOnMc(buttonToClaim);
                            buttonToClaim.TouchTap += GoToNextStep;
                        }
                        else
                        {
                            GoToNextStep();
                        }
                    }
                    else GoToNextStep();
                    break;
                case Step.WaitForClosing:
                    // A PASS that is not ONLINE cancels here. Otherwise the step waits for FocusIn
                    // on the event menu for PASS, or on the battle pass screen for PROGRESSION.
                    if (Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE
                        && battlePassType == BattlePassType.PASS)
                    {
                        MayCancelTutorial();
                    }
                    else
                    {
                        if (battlePassType == BattlePassType.PASS)
                        {
                            eventMenu.FocusIn += GoToNextStep;
                        }
                        else if (battlePassType == BattlePassType.PROGRESSION)
                        {
                            battlePassMenu.FocusIn += GoToNextStep;
                        }
                    }
                    break;
                case Step.ShowInformation:
                    if (battlePassType == BattlePassType.PASS)
                    {
                        // The info screens are pushed without awaiting them, so GoToNextStep below
                        // runs while the screen is still being shown.
                        EventInfo eventInfo = new EventInfo();

                        FlashTools.PushScreenWithBlurAsync(eventInfo).FireAndForgetTask();
                    }
                    else if (battlePassType == BattlePassType.PROGRESSION)
                    {
                        // The running progression event supplies the content; when none runs, the
                        // collection info screen is shown instead.
                        BattlePassProgressEvent battlePassEvent = Root.GetGlobalComponent<SEMComponent>().RunningEvent<BattlePassProgressEvent>();
                        if (battlePassEvent != null)
                        {
                            BattlePassContent content = BattlePassContent.From(battlePassEvent);
                            BattlePassProgressionEventInfo battlePassEventInfo = new BattlePassProgressionEventInfo(content);

                            FlashTools.PushScreenWithBlurAsync(battlePassEventInfo).FireAndForgetTask();
                        }
                        else
                        {
                            //In case data was reset but the tutorial finished status was not meaning there is no event currently running
                            CollectionEventInfo collectionEventInfo = new CollectionEventInfo();

                            FlashTools.PushScreenWithBlurAsync(collectionEventInfo).FireAndForgetTask();
                        }

                    }
                    // Leads to Finished, the member after ShowInformation.
                    GoToNextStep();
                    break;
            }
        }

        /// <summary>
        /// Undoes what the matching StartStep case hooked and records the tracking milestone for
        /// that step.
        /// </summary>
        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.ShowTapOnEventButton:
                    Tutorial.HideTutorialHand();

                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    // Removed here as well as in DLCPopupShown, so a tap that shows no popup does
                    // not leave the handler behind.
                    eventManager.UI_ShowDLCPopup -= DLCPopupShown;
                    mainMenu.btnBattlePass.TouchTap -= GoToNextStep;
                    TrackProgress(GameTrackingComponent.TutorialProgress.tle_battle_pass_tapped_bp_button);
                    break;

                case Step.ShowJoiningMessage:
                    Tutorial.HideTutorialHand();
                    Tutorial.HideTutorialSpeechBubble();
                    eventMenu.header.btnCheck.TouchTap -= GoToNextStep;
                    TrackProgress(GameTrackingComponent.TutorialProgress.tle_battle_pass_tapped_bp_join_button);
                    break;
                case Step.WaitForOpeningBattlePass:
                    eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnBattlePassScreenOpened -= GoToNextStep;
                    TrackProgress(GameTrackingComponent.TutorialProgress.tle_battle_pass_open_progression_bp_pop_up);
                    break;

                case Step.WaitForScrolling:
                    battlePassMenu.TutorialScrollingFinished -= GoToNextStep;
                    break;

                case Step.ShowTapOnReward:
                    Tutorial.HideCover();
                    Tutorial.HideTutorialHand();

                    // Null when no unclaimed reward was found, because then no handler was added.
                    if (buttonToClaim != null)
                    {
                        buttonToClaim.TouchTap -= GoToNextStep;
                    }
                    //Do not trigger the TLE narrative offline anymore
                    SideProgressNarrative.CanProgressTLENarrativeOffline = false;

                    TrackProgress(GameTrackingComponent.TutorialProgress.tle_battle_pass_tapped_reward);
                    break;

                case Step.WaitForClosing:
                    // Uses the same branch on the pass type as the subscription in StartStep, so
                    // the handler comes off the same screen it went on.
                    if (battlePassType == BattlePassType.PASS)
                    {
                        eventMenu.FocusIn -= GoToNextStep;
                    }
                    else if (battlePassType == BattlePassType.PROGRESSION)
                    {
                        battlePassMenu.FocusIn -= GoToNextStep;
                    }
                    break;
                case Step.Finished:
                    // Reached only on leaving Finished, which records that the battle pass was
                    // closed.
                    TrackProgress(GameTrackingComponent.TutorialProgress.tle_battle_pass_closed_bp);
                    break;
            }
        }

        /// <summary>
        /// Runs once per subscription: it unhooks itself, calls EndStep for the current step
        /// without changing the step, so the tap handler and tracking are undone, then disables UI
        /// input and waits for the DownloadContent menu before watching for its removal.
        /// </summary>
        private void DLCPopupShown(IEnumerable<Installation> obj)
        {
            EventManager eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.UI_ShowDLCPopup -= DLCPopupShown;
            EndStep(CurrentStep);
            FlashTools.DisableUiInput();
            WaitForMenu<DownloadContent>(result =>
            {
                dlcPopup = result;
                dlcPopup.RemovedFromStage += DLCPopupClosed;
                // Any input block is dropped so the player can use the popup.
                inputBlock?.Dispose();
                inputBlock = null;
            });
        }

        private void DLCPopupClosed(object sender, EventArgs e)
        {
            dlcPopup.RemovedFromStage -= DLCPopupClosed;
            // Restarts from WaitForEventButton, which waits for the button again and then shows
            // the hand once more.
            GoToStep(Step.WaitForEventButton);
        }

        /// <summary>
        /// Repeats the WaitForClosing check when the status changes while already in that step.
        /// </summary>
        private void EasyOnline_OnConnectionStatusChanged(EasyOnlineComponent.EConnectionStatus obj)
        {
            if (CurrentStep == Step.WaitForClosing
                && Root.GetGlobalComponent<EasyOnlineComponent>().ConnectionStatus != EasyOnlineComponent.EConnectionStatus.ONLINE
                && battlePassType == BattlePassType.PASS)
            {
                MayCancelTutorial();
            }
        }

        /// <summary>
        /// Cancels the tutorial, and if the battle pass screen was opened, arranges for it to pop
        /// the top menu once the screen next gains focus.
        /// </summary>
        private void MayCancelTutorial()
        {
            CancelTutorial();

            if (battlePassMenu != null)
            {
                battlePassMenu.FocusIn += OnBattlePassMenuFocusIn;
            }
        }

        private void OnBattlePassMenuFocusIn(object sender, EventArgs e)
        {
            // Unsubscribes first, so only one pop happens.
            battlePassMenu.FocusIn -= OnBattlePassMenuFocusIn;
            Root.Instance.MenuStack.Pop();
        }

        /// <summary>
        /// Each milestone is sent as a display action with the given progress value.
        /// </summary>
        private void TrackProgress(GameTrackingComponent.TutorialProgress progress)
        {
            var args = new TutorialInteractionArgs()
            {
                tutorialAction = GameTrackingComponent.TutorialAction.display,
                tutorialProgress = progress
            };

            Tracking.TutorialInteraction(args);
        }

        /// <summary>
        /// Member order is the path for every GoToNextStep, e.g. WaitForScrolling, WaitForButton,
        /// ShowTapOnReward, WaitForClosing, then ShowInformation and Finished.
        /// </summary>
        public enum Step
        {
            WaitForStart,
            WaitForEventButton,
            ShowTapOnEventButton,
            WaitForOpeningEvent,
            ShowJoiningMessage,
            WaitForOpeningBattlePass,
            WaitForScrolling,
            WaitForButton,
            ShowTapOnReward,
            WaitForClosing,
            ShowInformation,
            Finished
        }

        /// <summary>
        /// Decides when the tutorial may start by watching EventManager until a pending battle pass
        /// is found.
        /// </summary>
        public class Condition : TutorialCondition
        {
            protected override void RegisterEvents()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                // Only the main menu event is watched at first; the other handlers are added when
                // they are needed.
                eventManager.OnMainMenuButtonsShown += OnMainMenuButtonsShown;
            }

            protected override void UnregisterEvents()
            {
                // Removes every handler this class may add; removing a handler that was never
                // added leaves a C# event unchanged.
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnMainMenuButtonsShown -= OnMainMenuButtonsShown;
                eventManager.OnBattlePassEventStartedShown -= OnBattlePassEventStartedShown;
                eventManager.OnEventStatusStartedClosed -= OnBattlePassEventStartedClosed;
                eventManager.OnBattlePassEventStartedShown -= Fulfill;
                eventManager.OnEventMainOpened -= Fulfill;
                eventManager.OnBattlePassScreenOpened -= Fulfill;
            }

            private void OnMainMenuButtonsShown()
            {
                BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
                // An active event is checked now; otherwise the check waits until the
                // event-started screen has been shown and closed.
                if (battlePassData.IsEventActive)
                {
                    MayFulfill(battlePassData);
                }
                else
                {
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnBattlePassEventStartedShown += OnBattlePassEventStartedShown;
                }
            }

            private void OnBattlePassEventStartedShown()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                // Each handler is removed before it is added, so repeated calls leave a single
                // subscription.
                eventManager.OnBattlePassEventStartedShown -= OnBattlePassEventStartedShown;
                eventManager.OnEventStatusStartedClosed -= OnBattlePassEventStartedClosed;
                eventManager.OnEventStatusStartedClosed += OnBattlePassEventStartedClosed;
            }

            private void OnBattlePassEventStartedClosed()
            {
                BattlePassDataProvider battlePassData = Root.GetGlobalComponent<BattlePassDataProvider>();
                if (battlePassData.IsEventActive)
                {
                    MayFulfill(battlePassData);
                }
            }

            private void MayFulfill(BattlePassDataProvider battlePassData)
            {
                // Stored even when no tutorial is pending, since the same value is used to look up
                // whether the tutorial is finished.
                eventID = battlePassData.ActiveEventName;
                // The finished check is keyed by the event name, so each new event can run the
                // tutorial again.
                bool isTutorialPending = battlePassData.IsUnlocked && !Root.GetGlobalComponent<TutorialManager>().IsTutorialFinished(eventID);
                if (isTutorialPending)
                {
                    battlePassType = battlePassData.BattlePassType;
                    // While a started screen is still required, rewards are assumed to be waiting,
                    // and the decision waits until that screen has closed and MayFulfill runs
                    // again.
                    if (battlePassData.IsStartedScreenRequired)
                    {
                        hasAnyUnclaimedRewards = true;

                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnBattlePassEventStartedShown -= OnBattlePassEventStartedShown;
                        eventManager.OnBattlePassEventStartedShown += OnBattlePassEventStartedShown;
                    }
                    else
                    {
                        // Waiting rewards start the tutorial at once; otherwise it starts only
                        // when the player opens the event main screen for PASS or the battle pass
                        // screen for PROGRESSION.
                        if (battlePassData.GetFirstUnclaimedReward() != null)
                        {
                            hasAnyUnclaimedRewards = true;

                            Fulfill();
                        }
                        else
                        {
                            hasAnyUnclaimedRewards = false;

                            if (battlePassType == BattlePassType.PASS)
                            {
                                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                                eventManager.OnEventMainOpened -= Fulfill;
                                eventManager.OnEventMainOpened += Fulfill;
                            }
                            else if (battlePassType == BattlePassType.PROGRESSION)
                            {
                                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                                eventManager.OnBattlePassScreenOpened -= Fulfill;
                                eventManager.OnBattlePassScreenOpened += Fulfill;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Handlers are removed before Fulfilled, so no later event can fulfil twice.
            /// </summary>
            private void Fulfill()
            {
                UnregisterEvents();
                Fulfilled();
            }
        }
    }
}
