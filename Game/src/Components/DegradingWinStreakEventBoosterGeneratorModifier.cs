/*
 * At level start, if a character template name is configured and a degrading win-streak event is
 * running on the current level, this modifier writes that name into the referenced
 * BoosterGenerator. Otherwise the generator keeps whatever template name it already had.
 */
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Components
{
    [Component("Components/DegradingWinStreakEventBoosterGeneratorModifier", false)]
    public class DegradingWinStreakEventBoosterGeneratorModifier : BoosterGeneratorModifier
    {
        public BoosterGenerator BoosterGenerator { get; set; }

        public string EventCharacterTemplateName { get; set; }

        private bool IsEventCharacterTemplateNameConfigured
        {
            get => !string.IsNullOrEmpty(this.EventCharacterTemplateName);
        }

        private bool IsEventRunningOnCurrentLevel
        {
            get
            {
                var eventActivity = this.World.GetGlobalComponent<EventActivity>();
                // Any running event of this type counts; only whether one exists matters, not
                // which one.
                var dwwsEvent = eventActivity.GetFirstRunningEventOnCurrentLevel<DegradingWinStreakEvent>();

                var isEventActive = dwwsEvent != null;

                return isEventActive;
            }
        }

        /// <summary>
        /// The template-name check comes first, so with an empty name the event lookup never runs.
        /// </summary>
        protected override bool CanModify() => this.IsEventCharacterTemplateNameConfigured && this.IsEventRunningOnCurrentLevel;

        protected override void Modify() => this.BoosterGenerator.EventCharacterTemplateName = this.EventCharacterTemplateName;
    }
}
