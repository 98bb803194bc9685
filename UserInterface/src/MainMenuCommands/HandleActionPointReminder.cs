/*
 * Decides whether to remind the player about action points by opening the task list after they
 * come back to the main menu. Scene-changing main-menu entries advance a small state machine, and
 * CanExecute checks the reminder conditions only in the Returned state, then drops back to
 * Entered. Execution just delegates to the supplied task list command.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Game.Components;
using Game.DataTables;
using Game.Scripts.Events;
using Game.Tutorials;
using UserInterface.Commands;

namespace UserInterface.MainMenuCommands
{
    public class HandleActionPointReminder : AsyncCommand, IDisposable
    {
        /// <summary>
        /// Idle before the first scene-changing main-menu entry, Entered after it, Returned after
        /// any later one.
        /// </summary>
        public enum State
        {
            Idle,
            Entered,
            Returned
        }

        private readonly ShowTaskListCommand showTaskListCommand;
        private readonly EventManager eventManager;

        private HandleActionPointReminder.State state = HandleActionPointReminder.State.Idle;
        private bool disposed = false;

        public HandleActionPointReminder(ShowTaskListCommand showTaskListCommand)
        {
            this.showTaskListCommand = showTaskListCommand ?? throw new ArgumentNullException(nameof(showTaskListCommand));

            eventManager = Root.GetGlobalComponent<EventManager>();
            eventManager.OnEnterMainMenu += EnterMainMenu;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                eventManager.OnEnterMainMenu -= EnterMainMenu;
                disposed = true;
            }
        }

        /// <summary>
        /// Has a side effect: any call made in the Returned state with no running tutorial resets
        /// the state to Entered, so the conditions are checked at most once per return and a second
        /// call gives false.
        /// </summary>
        public override bool CanExecute()
        {
            var campaign = Root.GetGlobalComponent<Campaign>();

            bool result = false;
            if (state == State.Returned && Root.Instance.TutorialManager.CurrentTutorial == null)
            {
                var progression = Root.GetGlobalComponent<Progression>();
                var features = Root.GetGlobalComponent<Features>();

                // Needs either trigger plus the feature switch; with both triggers off, for
                // example a level limit of 0 and an empty story name, the reminder never shows.
                if ((IsTriggeredByLevel() || IsTriggeredByStory()) && features.IsActionPointReminderEnabled)
                {
                    var activeMainStories = progression.ActiveMainStories();
                    if (activeMainStories.Any())
                    {
                        var economy = Root.GetGlobalComponent<Economy>();
                        var acquiredActionPoints = economy.GetBalance(CurrencyType.ActionPoint);
                        bool LeftLastLevelByVictory = Root.GetGlobalComponent<QuestManager>().LeftLastLevelByVictory;

                        // Only a return after winning the last level can show the reminder.
                        if (LeftLastLevelByVictory)
                        {
                            // True when the balance covers the next step of any active main story;
                            // a balance of 10 against needs of 12 and 8 qualifies through the
                            // second story.
                            bool PointsLimitToDisplayPopUpReachedForAtLeastOneOfMyStories = activeMainStories
                                .Select(poiData => campaign.GetActionPointsNeededForNextStep(poiData.Narrative))
                                .Where(actionPointsNeeded => acquiredActionPoints >= actionPointsNeeded)
                                .Any();

                            if (PointsLimitToDisplayPopUpReachedForAtLeastOneOfMyStories)
                            { 
                                result = true;
                            }
                        }
                    }
                }

                state = State.Entered;
            }

            return result;
        }

        public override async Task ExecuteAsync()
        {
            await showTaskListCommand.ExecuteAsync();
        }

        private void EnterMainMenu(EnterMainMenuEventArgs args)
        {
            // Entries without a scene change do not count as leaving and returning.
            if (args.SceneChanged)
            {
                GoToNextState();
            }
        }

        private void GoToNextState()
        {
            if (state == State.Idle)
            {
                state = State.Entered;
            }
            else // state == State.Entered || state == State.Returned
            {
                state = State.Returned;
            }
        }

        /// <summary>
        /// A positive limit keeps the trigger active until that many levels are completed; with a
        /// limit of 5, three completed levels still trigger, five do not.
        /// </summary>
        private bool IsTriggeredByLevel()
        {
            var configDataTable = Root.GetGlobalComponent<ConfigDataTable>();
            var playerSave = Root.GetGlobalComponent<PlayerSave>();

            var lastActionPointReminderLevel = configDataTable.Config.LastActionPointReminderLevel;
            if (lastActionPointReminderLevel > 0)
            {
                return playerSave.LevelsCompleted < lastActionPointReminderLevel;
            }

            return false;
        }

        /// <summary>
        /// Active until the configured narrative is completed; an empty name disables this trigger.
        /// </summary>
        private bool IsTriggeredByStory()
        {
            var configDataTable = Root.GetGlobalComponent<ConfigDataTable>();
            var progression = Root.GetGlobalComponent<Progression>();

            var lastActionPointReminderStory = configDataTable.Config.LastActionPointReminderStory;
            if (!string.IsNullOrEmpty(lastActionPointReminderStory))
            {
                var isNarrativeCompleted = progression.IsNarrativeCompleted(lastActionPointReminderStory);
                return !isNarrativeCompleted;
            }

            return false;
        }
    }
}
