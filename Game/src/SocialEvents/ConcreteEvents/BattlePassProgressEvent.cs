/*
 * A battle pass event that is scored on level completion and pays out through BattlePassRewarding
 * milestones. The EventTuning properties are filled from the server event template. OnInit derives
 * the scoring cap from those milestones. The remaining members expose UI values, a DLC list parsed
 * from a comma-separated tuning string, and tracking identifiers that fold claimed rewards into
 * the final score.
 */
using System.Collections.Generic;
using Game.Components;
using System.Linq;
using Game.DataTables;
using Game.Rewards;
using Game.SocialEvents;
using Game.SocialEvents.Rewarding;
using Game.SocialEvents.Scoring;
using Game.Tracking;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using Newtonsoft.Json;

namespace Game.SocialEvents.ConcreteEvents
{
    /// <summary>
    /// A BattlePassProgressEvent consists of a  series of milestones claimable, along with a tile that is collected each time a match lvel is completed.
    /// </summary>
    public class BattlePassProgressEvent : SocialEvent<LevelCompleteScoring, BattlePassRewarding>, IShowableEventContent, IDownloadableContent, IHasIrisAsset
    {
        [EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text)]
        public MultilingualString Title { get; private set; }

        [EventTuning("_battle_pass_theme", SEMTemplateAttribute.EventTemplateType.Text)]
        public MultilingualString BattlePassTheme { get; private set; }

        [EventTuning("_icon", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))]
        public IrisAssetPath IconName { get; private set; }

        [EventTuning("_first_time_multiplier", SEMTemplateAttribute.EventTemplateType.Integer)]
        public int FirstTimeMultiplier { get; private set; }

        [EventTuning("_theme", SEMTemplateAttribute.EventTemplateType.PlainText)] public string Theme {get; private set; }
        [EventTuning("_main_screen_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))] public IrisAssetPath MainScreenBg {get; private set; }
        [EventTuning("_event_status_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))] public IrisAssetPath EventStatusBg {get; private set; }
        
        [EventTuning("_mandatory_dlc", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string MandatoryDlc { get; private set; }

        /// <summary>
        /// Returns zero, whereas CollectionEvent reads its required level from the config table.
        /// </summary>
        public override int RequiredLevel => 0;
        public string EventTitle => Title;
        public string UIEventId => "BattlePassProgress";
        public bool IsBattlePass => true;
        /// <summary>
        /// Relies on Rewarding.PremiumFeaturedReward being populated when this is read.
        /// </summary>
        public string ShowableCharacter => Rewarding.PremiumFeaturedReward.Reward.Id;
        public string CollectibleTag => Scoring.ScoreIndicatorTag;
        /// <summary>
        /// Each completed level counts as exactly one collected item. The collection events report
        /// their scoring's unaccounted tokens instead.
        /// </summary>
        public int CollectedAmountInLevel => 1;
        public bool IsEligibleForMultiplier => Scoring.IsEligibleForScoreMultiplier();
        public bool HasScoreMultiplier => Scoring.HasScoreMultiplier;

        /// <summary>
        /// Splits on commas and trims each entry, so "a, b" yields "a" and "b". A null tuning value
        /// gives an empty sequence.
        /// </summary>
        IEnumerable<string> IDownloadableContent.MandatoryDlcs => MandatoryDlc?.Split(',').Select(dlc => dlc.Trim()) ?? Enumerable.Empty<string>();
        IEnumerable<string> IDownloadableContent.AdditionalDlcs => Enumerable.Empty<string>();

        // Methods
        
        protected override void OnInit()
        {
            // The cap is the sum of every milestone's RequiredTokens plus one. For example,
            // milestones of 10, 20 and 30 give a MaxScore of 61. This must run after the rewarding
            // milestones have been read, because it depends on them.
            Scoring.MaxScore = Rewarding.Milestone.Sum(milestone => milestone.RequiredTokens) + 1;
        }

        /// <summary>
        /// No event-specific progress is carried over from another instance.
        /// </summary>
        protected override void CopyProgressFrom(SocialEvent<LevelCompleteScoring, BattlePassRewarding> other)
        {

        }
        
        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource()
        {
            return GameTrackingComponent.IncomeSource.TLE_PROGRESSBATTLEPASS;
        }

        internal override GameTrackingComponent.TleType GetTrackingTleType()
        {
            return GameTrackingComponent.TleType.PROGRESSBATTLEPASS;
        }

        internal override int GetTrackingFinalScore()
        {
            // The tracked final score is the base score plus whatever the rewarding reports as
            // claimed score.
            int score = base.GetTrackingFinalScore();
            score += Rewarding.GetClaimedScore();
            return score;
        }
    }
}
