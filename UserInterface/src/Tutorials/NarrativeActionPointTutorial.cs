using System.Linq;
using Game;
using Game.Scripts.Events;
using UserInterface.Screens;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Game.Components;
using UserInterface.MovieClips;
using Game.Scripts.Stages;
using Ixtarex.Engine;
using Ixtarex.Logs;
using Game.Tutorials;
using Game.Items;
using Game.DataTables;
using Ixtarex.Engine.UI.Layout;
using Game.Tracking;
using Game.Tracking.DataClasses;

namespace UserInterface.Tutorials
{
    /// <summary>
    /// Leads the player from the main menu into a tutorial story scene with simulated cost, then
    /// shows the out-of-action-points screen with a speech bubble.
    /// </summary>
    public sealed class NarrativeActionPointTutorial : TutorialBase<NarrativeActionPointTutorial.Step>
    {
        public enum Step
        {
            EnterMainMenu,
            WaitForCharacterUnlock,
            WaitForNarrative,
            OutOfActionPoints,
            Finished,
        }

        /// <summary>
        /// Point of interest and narrative that the scripted scene is started on; both must exist
        /// in the campaign data or the dictionary lookup throws.
        /// </summary>
        private const string kTutorialPOI = "Loc1_Building1";
        private const string kTutorialNarrativeID = "Loc1_Building1_Tutorial_Narrative";

        public override string ID { get => "NarrativeActionPointTutorial"; }

        public NarrativeActionPointTutorial()
        {
            this.ShouldBlockCamera = true;
        }

        protected override void StartStep(Step step)
        {
            // Switches on CurrentStep rather than the step argument, so it relies on the two being
            // equal when called.
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    // Closing the scene is blocked and its cost is faked until WaitForNarrative
                    // ends, where both are restored.
                    this.NarrativeCloseEnabled = false;
                    this.FakeNarrativeCost = true;

                    // If the main menu is already on top no menu-enter event will come, so the
                    // step advances at once instead of waiting.
                    bool mainMenuVisible = Root.Instance.MenuStack.Top is UserInterface.Screens.MainMenu;
                    if (mainMenuVisible)
                    {
                        this.GoToNextStep();
                    }
                    else
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnEnterMainMenu += this.GoToNextStep;
                    }
                    break;
                case Step.WaitForCharacterUnlock:
                    var firstCharacter = GetCharacterData("C_Mickey");
                    // Advances only when the character is owned and not among the unchecked story
                    // rewards; otherwise it waits for the next main menu entry and moves on then
                    // without re-checking.
                    if (CharacterUnlocked(firstCharacter) && CharacterUnclaimed(firstCharacter))
                    {
                        this.GoToNextStep();
                    }
                    else
                    {
                        EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                        eventManager.OnEnterMainMenu += this.GoToNextStep;
                    }
                    break;
                case Step.WaitForNarrative:
                    EventManager narrativeStepEventManager = Root.GetGlobalComponent<EventManager>();
                    // Both subscriptions are removed in EndStep for WaitForNarrative; hiding the
                    // speech bubble is what ends the step.
                    narrativeStepEventManager.OnNarrativeStep += OnNarrativeStep;
                    EventManager hideNarrativeSpeechBubbleEventManager = Root.GetGlobalComponent<EventManager>();
                    hideNarrativeSpeechBubbleEventManager.OnHideNarrativeSpeechBubble += GoToNextStep;

                    var campaignDataTable = Root.GetGlobalComponent<CampaignDataTable>();
                    var poiData = campaignDataTable.POIs[kTutorialPOI];
                    var mainMenu = Root.Instance.MenuStack.GetMenuByType(typeof(MainMenu)) as MainMenu;
                    mainMenu.StartNarrativeOnPOI(new POIAndCustomization(poiData, 0, false), kTutorialNarrativeID);

                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Show,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.ActionPointsRewardNarrative1
                    });
                    break;
                case Step.OutOfActionPoints:
                    // Posted to the world context so the screen is pushed on the world's update
                    // rather than inside the event handler that ended the previous step.
                    Root.Instance.Stage.World.Context.Post(t =>
                    {
                        var outOfActionPointsScreen = new OutOfActionPoints(true);
                        Root.Instance.MenuStack.Push(outOfActionPointsScreen);
                        Topbar.Instance.Hide(true);

                        var characterData = Root.GetGlobalComponent<CharacterDataTable>().Characters["C_Mickey"];
                        string playButtonText = Root.Instance.Localization.FormatString((LocId)"UI.Play");
                        // The button callback removes the screen and the bubble and finishes the
                        // tutorial.
                        Tutorial.ShowTutorialSpeechBubble("Island1Narrative.Loc1_Building1_Tutorial_Narrative06", characterData, VerticalAnchor.Bottom, Tutorial.CharacterPosition.Right, "pose_happy", true, Screens.Narrative.BubbleArrowPosition.none, true, playButtonText, this.HideOutOfActionPointsScreen);
                    }, this);
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (CurrentStep)
            {
                case Step.EnterMainMenu:
                    EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                    eventManager.OnEnterMainMenu -= this.GoToNextStep;

                    // Removing a handler that was never added is harmless for C# events, so this
                    // unsubscribe needs no matching subscription in this step.
                    EventManager onNarrativeStepeventManager = Root.GetGlobalComponent<EventManager>();
                    onNarrativeStepeventManager.OnNarrativeStep -= OnNarrativeStep;
                    break;
                case Step.WaitForCharacterUnlock:
                    EventManager unlockeventManager = Root.GetGlobalComponent<EventManager>();
                    unlockeventManager.OnEnterMainMenu -= this.GoToNextStep;
                    break;
                case Step.WaitForNarrative:
                    this.NarrativeCloseEnabled = true;
                    this.FakeNarrativeCost = false;

                    EventManager hidespeechBubbleEventManager = Root.GetGlobalComponent<EventManager>();
                    hidespeechBubbleEventManager.OnHideNarrativeSpeechBubble -= GoToNextStep;

                    EventManager OnNarrativeStepeventManager = Root.GetGlobalComponent<EventManager>();
                    OnNarrativeStepeventManager.OnNarrativeStep -= OnNarrativeStep;

                    // Logged when the scene ends, closing the Show reported when the step started.
                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Interact,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.ActionPointsRewardNarrative1
                    });
                    break;
            }
        }

        private void HideOutOfActionPointsScreen()
        {
            Root.Instance.MenuStack.Remove(typeof(OutOfActionPoints));
            Tutorial.HideTutorialSpeechBubble();
            this.GoToNextStep();
        }

        private static CharacterData GetCharacterData(string id)
        {
            return Root.GetGlobalComponent<CharacterDataTable>().Characters[id];
        }

        private static bool CharacterUnlocked(CharacterData character)
        {
            return Root.Instance.Inventory.HasItem(character);
        }

        private static bool CharacterUnclaimed(CharacterData character)
        {
            var progression = Root.GetGlobalComponent<Progression>();
            // True when the character is not waiting among the unchecked story rewards.
            return !progression.UncheckedStoryRewards.OfType<CharacterData>().Contains(character);
        }

        private void OnNarrativeStep(Game.DataTables.NarrativeStep narrativeStep)
        {
            switch (narrativeStep.Id)
            {
                // Reaching this scene step ends the narrative's tracked phase and reports the
                // out-of-action-points phase as shown.
                case "Loc1_Building1_Tutorial_Narrative04":
                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Interact,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.ActionPointsRewardNarrative1
                    });
                    this.Tracking.TutorialInteraction(new TutorialInteractionArgs
                    {
                        tutorialAction = GameTrackingComponent.TutorialAction.Show,
                        tutorialProgress = GameTrackingComponent.TutorialProgress.OutOfActionPoints
                    });
                    break;
            }
        }
    }
}
