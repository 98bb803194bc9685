/*
 * Configures the shared clearer-booster tutorial for the row clearer: its HUD button, booster
 * type, the event manager's row-clearer activation and deactivation events, and the tracking
 * progress reported at each stage.
 */
using Game.Boosters;
using Game.Scripts.Events;
using Game.Tracking;
using UserInterface.MovieClips;
using UserInterface.Screens;

namespace UserInterface.Tutorials
{
    public class RowClearerTutorial : ClearerBoosterTutorial
    {
        /// <summary>
        /// Evaluates to the class name, RowClearerTutorial.
        /// </summary>
        public override string ID => $"{nameof(RowClearerTutorial)}";

        /// <summary>
        /// Null when there is no menu stack.
        /// </summary>
        public override ButtonActivateBooster BtnBooster => Root.Instance.MenuStack?.GetMenuByType<IngameHUD>().btnRowClearer;
        public override BoosterType BoosterType => BoosterType.BoosterRowClearer;

        protected override void RegisterOnActivationEvents()
        {
            // Unregister removes the same two handlers, so the two methods must stay in step with
            // each other.
            Root.GetGlobalComponent<EventManager>().UI_RowClearerTime += OnActivationTime;
            Root.GetGlobalComponent<EventManager>().UI_OnRowClearerDeactivate += OnDeactivationTime;
        }

        protected override void UnregisterOnActivationEvents()
        {
            Root.GetGlobalComponent<EventManager>().UI_RowClearerTime -= OnActivationTime;
            Root.GetGlobalComponent<EventManager>().UI_OnRowClearerDeactivate -= OnDeactivationTime;
        }

        protected override GameTrackingComponent.TutorialProgress GetTapOnButtonTrackingProgress()
        {
            // Row clearer reports BOMB_6 to BOMB_8; the column clearer continues with BOMB_9 to
            // BOMB_11.
            return GameTrackingComponent.TutorialProgress.BOMB_6;
        }

        protected override GameTrackingComponent.TutorialProgress GetActivationTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.BOMB_7;
        }

        protected override GameTrackingComponent.TutorialProgress GetReminderTrackingProgress()
        {
            return GameTrackingComponent.TutorialProgress.BOMB_8;
        }
    }
}
