/*
 * Configures the shared clearer-booster tutorial for the column clearer: its HUD button, booster
 * type, the event manager's column-clearer activation and deactivation events, and the tracking
 * progress reported at each stage.
 */
using Game.Boosters;
using Game.Scripts.Events;
using Game.Tracking;
using UserInterface.MovieClips;
using UserInterface.Screens;

namespace UserInterface.Tutorials
{
    public class ColumnClearerBoosterTutorial : ClearerBoosterTutorial
    {
        public override string ID => "ColumnClearerTutorial";

        /// <summary>
        /// Null when there is no menu stack.
        /// </summary>
        public override ButtonActivateBooster BtnBooster => Root.Instance.MenuStack?.GetMenuByType<IngameHUD>().btnColumnClearer;
        public override BoosterType BoosterType => BoosterType.BoosterColumnClearer;

        protected override void RegisterOnActivationEvents()
        {
            // Unregister must remove exactly these two handlers, or they stay attached after the
            // tutorial ends.
            Root.GetGlobalComponent<EventManager>().UI_ColumnClearerTime += OnActivationTime;
            Root.GetGlobalComponent<EventManager>().UI_OnColumnClearerDeactivate += OnDeactivationTime;
        }

        protected override void UnregisterOnActivationEvents()
        {
            Root.GetGlobalComponent<EventManager>().UI_ColumnClearerTime -= OnActivationTime;
            Root.GetGlobalComponent<EventManager>().UI_OnColumnClearerDeactivate -= OnDeactivationTime;
        }

        protected override GameTrackingComponent.TutorialProgress GetTapOnButtonTrackingProgress()
        {
            // Column clearer reports BOMB_9 to BOMB_11; the row clearer uses BOMB_6 to BOMB_8 for
            // the same stages.
            return GameTrackingComponent.TutorialProgress.BOMB_9;
        }

        protected override GameTrackingComponent.TutorialProgress GetActivationTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.BOMB_10;
        }

        protected override GameTrackingComponent.TutorialProgress GetReminderTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.BOMB_11;
        }
    }
}
