/*
 * At level start, when any event runs on the current level and the current tutorial forbids
 * booster generation, this modifier overwrites the global BoosterSettings.EventTriggerDelayMS with
 * its own longer delay. This class never restores the previous value.
 */
using Game.SocialEvents;
using Game.Tutorials;
using Ixtarex.Engine;
using Ixtarex.Templates;
using System.Linq;

namespace Game.Components
{
    [Component("Components/DuringTutorialEventBoosterGeneratorModifier", false)]
    public class EventBoosterDuringTutorialGeneratorModifier : BoosterGeneratorModifier
    {
        /// <summary>
        /// Replaces the BoosterSettings default of 500 ms with 2500 ms when the conditions hold.
        /// </summary>
        public int EventTriggerDelayMS { get; set; } = 2500;

        private bool IsEventRunningOnCurrentLevel
        {
            get
            {
                var eventActivity = this.World.GetGlobalComponent<EventActivity>();
                var runningEvents = eventActivity.GetRunningEventsOnCurrentLevel();

                var isEventActive = runningEvents.Any();

                return isEventActive;
            }
        }

        private bool IsTutorialBlockingBoosterGenerate
        {
            get
            {
                var tutorialManager = this.World.GetGlobalComponent<TutorialManager>();
                var currentTutorial = tutorialManager.CurrentTutorial;

                // With no current tutorial nothing blocks; only a current tutorial whose
                // CanGenerateBoosters is false counts.
                var isActive = currentTutorial != null && !currentTutorial.CanGenerateBoosters;

                return isActive;
            }
        }

        private BoosterSettings BoosterSettings => this.World.GetGlobalComponent<BoosterSettings>();

        protected override bool CanModify() => this.IsEventRunningOnCurrentLevel && this.IsTutorialBlockingBoosterGenerate;

        /// <summary>
        /// This writes to a shared global component, so every reader of BoosterSettings sees the
        /// new delay.
        /// </summary>
        protected override void Modify() => this.BoosterSettings.EventTriggerDelayMS = this.EventTriggerDelayMS;
    }
}
