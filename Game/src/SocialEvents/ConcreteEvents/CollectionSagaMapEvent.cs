/*
 * A tile-collection event paired with MilestoneRewarding. The server template fills its title,
 * spawned tile, spawn amount, main character, icon, theme, backgrounds and a comma-separated
 * mandatory DLC list. Unlike the two battle pass events, it reports IsBattlePass as false and
 * takes its showable character from the MainCharacter tuning rather than from a featured reward.
 * It does not override the final tracking score, so only the base score is reported. The debug
 * cheats locate it as the running event to set its score and claim its rewards.
 */
using System.Collections.Generic;
using System.Linq;
using Game.SocialEvents.Scoring;
using Game.DataTables;
using Game.SocialEvents.Rewarding;
using Game.Tracking;
using Game.Rewards;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.SocialEvents.ConcreteEvents
{
    /// <summary>
    /// A CollectionSagaMapEvent consists of a series of milestones claimable, along with a tile that is collected each time a match level is completed or an obstacle destroyed.
    /// Archetype of this event is MilestoneRewarding.
    /// Terminology &amp; abbreviations: TLE = Time limited event; Sagamap = A series of cutscenes associated to a story arc. CSM = CollectionSagaMapEvent.
    /// </summary>
    public class CollectionSagaMapEvent : SocialEvent<TileCollectScoring, MilestoneRewarding>, IDownloadableContent, IShowableEventContent, IHasIrisAsset
    {
        [EventTuning("_title", SEMTemplateAttribute.EventTemplateType.Text)]
        public MultilingualString Title { get; private set; }

        [EventTuning("_tile_type_to_spawn", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string TileTypeToSpawn { get; private set; }

        [EventTuning("_spawn_amount", SEMTemplateAttribute.EventTemplateType.Integer)]
        public int SpawnAmount { get; private set; }

        /// <summary>
        /// Parsed from the template as a single-list entry of QuantifiedReward. ShowableCharacter
        /// dereferences it, so it must be set.
        /// </summary>
        [EventTuning("_main_character_id", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward))]
        public QuantifiedReward MainCharacter { get; private set; }

        [EventTuning("_icon", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))]
        public IrisAssetPath IconName { get; private set; }

        [EventTuning("_theme", SEMTemplateAttribute.EventTemplateType.PlainText)] public string Theme {get; private set; }
        [EventTuning("_main_screen_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))] public IrisAssetPath MainScreenBg {get; private set; }
        [EventTuning("_event_status_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))] public IrisAssetPath EventStatusBg {get; private set; }

        [EventTuning("_mandatory_dlc", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string MandatoryDlc { get; private set; }

        public override int RequiredLevel => 0;
        public string EventTitle => Title;
        public string UIEventId => "SagaMapCollection";
        public bool IsBattlePass => false;
        public string ShowableCharacter => MainCharacter.Reward.Id;
        /// <summary>
        /// Uses the scoring's indicator tag, not TileTypeToSpawn as CollectionEvent does.
        /// </summary>
        public string CollectibleTag => Scoring.ScoreIndicatorTag;
        /// <summary>
        /// Per-level collection comes from the scoring's unaccounted tokens.
        /// </summary>
        public int CollectedAmountInLevel => Scoring.UnaccountedTokens;
        public bool IsEligibleForMultiplier => Scoring.IsEligibleForScoreMultiplier();
        public bool HasScoreMultiplier => Scoring.HasScoreMultiplier;

        /// <summary>
        /// Same parsing as the battle pass event: commas split, entries trimmed, and null gives an
        /// empty sequence.
        /// </summary>
        IEnumerable<string> IDownloadableContent.MandatoryDlcs => MandatoryDlc?.Split(',').Select(dlc => dlc.Trim()) ?? Enumerable.Empty<string>();
        IEnumerable<string> IDownloadableContent.AdditionalDlcs => Enumerable.Empty<string>();

        // Methods

        protected override void CopyProgressFrom(SocialEvent<TileCollectScoring, MilestoneRewarding> other)
        {
        }

        internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource()
        {
            return GameTrackingComponent.IncomeSource.TLE_COLLECTION8MILLESTONE;
        }

        internal override GameTrackingComponent.TleType GetTrackingTleType()
        {
            // Shares its TLE type with CollectionEvent, although its income source differs.
            return GameTrackingComponent.TleType.COLLECTION8MILLESTONE;
        }
    }
}
