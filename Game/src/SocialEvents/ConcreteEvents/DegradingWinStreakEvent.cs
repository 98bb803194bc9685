/*
 * Declares a social event that scores with DegradingLevelCompleteScoring and pays out through
 * AdvantageRewarding, and that feeds the event-content UI through IShowableEventContent. Its
 * title, description and flavor text are tagged with EventTuning keys and have private setters. It
 * has no level requirement. OnInit caps the score from the reward milestones. Most display members
 * return fixed values, while the multiplier members ask the scoring object.
 */
namespace Game.SocialEvents.ConcreteEvents
{
    using System.Linq;
    using Game.SocialEvents.Scoring;
    using Game.SocialEvents.Rewarding;
    using Game.Tracking;

    public class DegradingWinStreakEvent 
        : SocialEvent<DegradingLevelCompleteScoring, AdvantageRewarding>
        , IShowableEventContent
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
                return 0;
            }
        }

        protected override void OnInit()
        {
            // Sets the score cap to the token requirement of the last milestone. A null or empty
            // milestone list gives 0. Example: milestones needing 3, 6 and 10 tokens give MaxScore
            // 10.
            Scoring.MaxScore = Rewarding.Milestone?.Any() is true ? Rewarding.Milestone.Last().RequiredTokens : 0;
        }

        /// <summary>
        /// Left empty, so no progress is carried over from another instance of this event type.
        /// </summary>
        protected override void CopyProgressFrom(SocialEvent<DegradingLevelCompleteScoring, AdvantageRewarding> other) { }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource() 
            => GameTrackingComponent.IncomeSource.DEGRADING_WIN_STREAK;

        internal override GameTrackingComponent.TleType GetTrackingTleType()
            => GameTrackingComponent.TleType.DEGRADINGWINSTREAK;

        internal override GameTrackingComponent.WinStreakEventType GetTrackingWinStreakEventType()
            => GameTrackingComponent.WinStreakEventType.DEGRADING_WIN_STREAK;

        public bool IsBattlePass => false;
        public string EventTitle => Title;
        public string ShowableCharacter => "C_Abu";
        public string CollectibleTag => string.Empty;
        public int CollectedAmountInLevel => 0;
        /// <summary>
        /// Both multiplier members are read from Scoring on each access, so they follow its current
        /// state.
        /// </summary>
        public bool IsEligibleForMultiplier => Scoring.IsEligibleForScoreMultiplier();
        public bool HasScoreMultiplier => Scoring.HasScoreMultiplier;
        public string Theme => string.Empty;
        public IrisAssetPath EventStatusBg => null;
        public IrisAssetPath MainScreenBg => null;
        /// <summary>
        /// UIEventId and ShowableCharacter are fixed strings. The UI receives the same values for
        /// every instance.
        /// </summary>
        public string UIEventId => "DegradingWinStreak";
    }
}
