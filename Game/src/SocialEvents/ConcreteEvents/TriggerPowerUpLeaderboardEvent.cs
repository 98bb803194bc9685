/*
 * Declares a leaderboard social event that scores triggered power-ups and rewards by leaderboard
 * rank. Its title, icon, character, theme and backgrounds come from EventTuning-tagged properties,
 * and it can run from the first level. The IShowableEventContent members pass these values and the
 * scoring's indicator tag, unaccounted score count and multiplier state to the UI. A leaderboard
 * background path is built from the event name and the power-up type.
 */
namespace Game.SocialEvents.ConcreteEvents
{
    using Game.SocialEvents.Scoring;
    using Game.SocialEvents.Rewarding;
    using Game.Tracking;

    public class TriggerPowerUpLeaderboardEvent 
        : SocialEvent<TriggerPowerUpScoring, LeaderboardRewarding>
        , IShowableEventContent
        , IHasIrisAsset
    {
        [EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text, null, null)]
        public MultilingualString Title { get; private set; }

        [EventTuning("_icon", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath), null)]
        public IrisAssetPath IconName { get; private set; }

        [EventTuning("_thematization_character", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
        public string ThematizationCharacter { get; private set; }

        [EventTuning("_theme", SEMTemplateAttribute.EventTemplateType.PlainText, null, null)]
        public string Theme { get; private set; }

        [EventTuning("_main_screen_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath), null)]
        public IrisAssetPath MainScreenBg { get; private set; }

        [EventTuning("_event_status_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath), null)]
        public IrisAssetPath EventStatusBg { get; private set; }

        public override int RequiredLevel
        {
            get
            {
                // This event can be run from the start
                return 0;
            }
        }

        /// <summary>
        /// Builds the path from the event Name and the scoring's power-up type. Example: Name
        /// "Spring" with type "Bomb" gives "Menus/images/TLE/topbg_Spring_Bomb.png".
        /// </summary>
        public string LeaderboardBgPath => "Menus/images/TLE/topbg_" + Name + "_" + Scoring.PowerUpTypeToTrigger + ".png";

        public string EventTitle => Title;
        public string UIEventId => "Leaderboard";
        public bool IsBattlePass => false;
        public string ShowableCharacter => ThematizationCharacter;
        public string CollectibleTag => Scoring.ScoreIndicatorTag;
        /// <summary>
        /// Reports the scoring's unaccounted scores rather than a fixed amount, so the count varies
        /// during a level.
        /// </summary>
        public int CollectedAmountInLevel => Scoring.UnaccountedScores;

        public bool IsEligibleForMultiplier => Scoring.IsEligibleForScoreMultiplier();
        public bool HasScoreMultiplier => Scoring.HasScoreMultiplier;

        /// <summary>
        /// Left empty, so no progress is carried over from another instance.
        /// </summary>
        protected override void CopyProgressFrom(SocialEvent<TriggerPowerUpScoring, LeaderboardRewarding> other) { }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource() 
            => GameTrackingComponent.IncomeSource.TLE_TRIGGERPOWERUPLEADERBOARD;

        internal override GameTrackingComponent.TleType GetTrackingTleType() 
            => GameTrackingComponent.TleType.TRIGGERPOWERUPLEADERBOARD;
    }
}
