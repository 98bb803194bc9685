/*
 * Declares a win-streak social event that scores with ResetingLevelCompleteScoring and rewards
 * with AdvantageRewarding. Its texts are tagged with EventTuning keys. Its unlock level comes from
 * ConfigDataTable, and its tracking overrides report the three-level win-streak income source,
 * event type and win-streak type.
 */
namespace Game.SocialEvents.ConcreteEvents
{
    using Game.SocialEvents.Scoring;
    using Game.SocialEvents.Rewarding;
    using Game.DataTables;
    using Game.Tracking;
    using Ixtarex.Engine;

    public class WinStreakEvent 
        : SocialEvent<ResetingLevelCompleteScoring, AdvantageRewarding>
	{
		[EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text, null, "title")]
		public MultilingualString Title { get; private set; }

		[EventTuning("_description", SEMTemplateAttribute.EventTemplateType.Text, null, "description")]
		public MultilingualString Description { get; private set; }

		[EventTuning("_flavor", SEMTemplateAttribute.EventTemplateType.Text, null, "flavor")]
		public MultilingualString FlavorText { get; private set; }

		public override int RequiredLevel
		{
			get
			{
				// Looked up on every access, so it needs GameApplication's world and
				// ConfigDataTable to be present.
				return GameApplication.Instance.World.GetGlobalComponent<ConfigDataTable>().Config.WinStreakEventRequiredLevel;
			}
		}

        /// <summary>
        /// Left empty, so no progress is copied from another instance of this event.
        /// </summary>
        protected override void CopyProgressFrom(SocialEvent<ResetingLevelCompleteScoring, AdvantageRewarding> other) { }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource() 
            => GameTrackingComponent.IncomeSource.TLE_WINSTREAK3LEVEL;

        internal override GameTrackingComponent.TleType GetTrackingTleType()
            => GameTrackingComponent.TleType.WINSTREAK3LEVEL;

        internal override GameTrackingComponent.WinStreakEventType GetTrackingWinStreakEventType()
            => GameTrackingComponent.WinStreakEventType.WIN_STREAK_EVENT;
	}
}
