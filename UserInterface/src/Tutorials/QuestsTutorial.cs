/*
 * Leads the player to the quests screen once enough levels are completed. The nested Condition
 * checks the level count each time the main menu is entered. The steps wait for the main menu's
 * task list to appear, point at the task list button until the quests menu opens, point at the
 * missions tab, then show a speech bubble and finish when it hides. The mainMenu and questsHitZone
 * fields are set in one step and read in a later one, so the steps have to run in this order.
 * Input on the item list is switched off when the task list step ends and back on when the tooltip
 * appears.
 */
using Game;
using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Screens;
using static UserInterface.Screens.Narrative;

namespace UserInterface.Tutorials
{
    public sealed class QuestsTutorial : TutorialBase<QuestsTutorial.Step>
    {
        public enum Step
        {
            WaitForAnimation,
            ShowTapOnTaskList,
            ShowTapOnMissions,
            ShowQuestTooltip,
            Finished
        }

        public class Condition : TutorialCondition
        {
            protected override void RegisterEvents()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnEnterMainMenu += EnterMainMenu;
            }

            protected override void UnregisterEvents()
            {
                EventManager eventManager = Root.GetGlobalComponent<EventManager>();
                eventManager.OnEnterMainMenu -= EnterMainMenu;
            }

            /// <summary>
            /// Checked on every main menu entry. Example: with QuestUnlockLevel 5, a player with 4
            /// levels completed is skipped and one with 5 fulfils the condition.
            /// </summary>
            private void EnterMainMenu(EnterMainMenuEventArgs args)
            {
                if (Root.GetGlobalComponent<PlayerSave>().LevelsCompleted >= Root.GetGlobalComponent<ConfigDataTable>().Config.QuestUnlockLevel)
                {
                    Fulfilled();
                }
            }
        }

        private MovieClip questsHitZone;

        private MainMenu mainMenu;

        private StoriesQuests storiesQuests;

        public override string ID => "QuestsTutorial";

        /// <summary>
        /// Looks the menu up on every read; the value is null while no StoriesQuests menu is on the
        /// stack.
        /// </summary>
        private MovieClip ItemList => Root.Instance.MenuStack.GetMenuByType<StoriesQuests>()?.ItemList;

        protected override void StartStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForAnimation:
                    Tutorial.ShowCover(128);
                    // Cached here because ShowTapOnTaskList uses mainMenu.btnTaskList without
                    // looking it up again.
                    mainMenu = Root.Instance.MenuStack.GetMenuByType<MainMenu>();
                    // Moves on only when MainMenu.TaskListShown becomes true, so the hand is not
                    // placed on the button before it shows.
                    WaitForProperty<bool>(mainMenu, nameof(MainMenu.TaskListShown), true, GoToNextStep);
                    break;
                case Step.ShowTapOnTaskList:
                    // Quests are started before the hand points at the task list, so the menu that
                    // opens has quests to show.
                    Root.GetGlobalComponent<QuestManager>().TryToStartQuests();
                    Tutorial.ShowTutorialHandOnMc(mainMenu.btnTaskList);
                    // Opening the StoriesQuests menu, not tapping the button, is what advances the
                    // step.
                    WaitForMenu<StoriesQuests>(result =>
                    {
                        storiesQuests = result;
                        GoToNextStep();
                    });
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.QuestTutorial_ClickOnTaskList
                    });
                    break;
                case Step.ShowTapOnMissions:
                    // The 500 ms delay lets the newly opened menu settle before its tabs are read.
                    Tween.DelayedCall(500, _ =>
                    {
                        // The hit zone is found by child name; the as cast gives null if that
                        // child is missing or is not a MovieClip.
                        questsHitZone = Root.Instance.MenuStack.GetMenuByType<StoriesQuests>().tabs.GetChildByName("hitzoneQuests") as MovieClip;
                        var hand = Tutorial.ShowTutorialHandOnMc(questsHitZone);
                        // The hand is moved 250 to the right and 70 down from where
                        // ShowTutorialHandOnMc placed it on the hit zone.
                        hand.X += 250;
                        hand.Y += 70;
                        // EndStep for this step removes this handler from questsHitZone, which is
                        // set only inside the delayed call.
                        questsHitZone.TouchTap += GoToNextStep;
                    });
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_STARTED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.QuestTutorial_ClickOnMissions
                    });
                    break;
                case Step.ShowQuestTooltip:
                    Tween.DelayedCall(500, _ =>
                    {
                        // The cover stays up from the missions step until the tooltip appears.
                        Tutorial.HideCover();
                        Tutorial.ShowTutorialSpeechBubble("Tutorial.MissionTuto_1", null, VerticalAnchor.TOP, Tutorial.CharacterPosition.Hidden, "idle", false);
                        // Dismissing the speech bubble is what ends the tutorial.
                        Tutorial.OnTutorialSpeechBubbleHide += GoToNextStep;
                        // Switches back on the item list input that was switched off when
                        // ShowTapOnTaskList ended.
                        ItemList.MouseEnabled = true;
                        ItemList.MouseChildren = true;
                    });
                    break;
            }
        }

        protected override void EndStep(Step step)
        {
            switch (step)
            {
                case Step.WaitForAnimation:
                    Tutorial.HideCover();
                    break;
                case Step.ShowTapOnTaskList:
                    var itemList = ItemList;
                    // A null check is needed because ItemList looks up the menu, which may not be
                    // on the stack when this step ends.
                    if (itemList != null)
                    {
                        itemList.MouseEnabled = false;
                        itemList.MouseChildren = false;
                    }
                    Tutorial.HideTutorialHand();
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.QuestTutorial_ClickOnTaskList
                    });
                    break;
                case Step.ShowTapOnMissions:
                    Tutorial.HideTutorialHand();
                    questsHitZone.TouchTap -= GoToNextStep;
                    Tracking.TutorialInteraction(new Game.Tracking.DataClasses.TutorialInteractionArgs
                    {
                        tutorialAction = Game.Tracking.GameTrackingComponent.TutorialAction.TUTORIAL_COMPLETED,
                        tutorialProgress = Game.Tracking.GameTrackingComponent.TutorialProgress.QuestTutorial_ClickOnMissions
                    });
                    break;
                case Step.ShowQuestTooltip:
                    Tutorial.OnTutorialSpeechBubbleHide -= GoToNextStep;
                    break;
            }
        }
    }
}
