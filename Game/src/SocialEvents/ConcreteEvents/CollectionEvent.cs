/*
 * A collection event scored by collecting a tuned tile type and paid out through
 * BattlePassRewarding milestones. Unlike the other two events, it has no mandatory DLC tuning
 * string. Its DLC names and UI title are built from ShortName, and its required level comes from
 * the global config table. Tracking reports it as a battle pass income source and adds the claimed
 * rewarding score to the final score.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using Game.DataTables;
using Game.Rewards;
using Game.SocialEvents;
using Game.SocialEvents.Scoring;
using Game.SocialEvents.Rewarding;
using Ixtarex.Aspects;
using Game.Tracking;

namespace Game.SocialEvents.ConcreteEvents
{
    // A CollectionEvent consists of a  series of milestones claimable, along with a tile that is collected each time a match lvel is completed.
    public class CollectionEvent : SocialEvent<TileCollectScoring, BattlePassRewarding>, IDownloadableContent, IShowableEventContent
    {
        [EventTuning("_short_name", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string ShortName { get; private set; }

        [EventTuning("_tile_type_to_spawn", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string TileTypeToSpawn { get; private set; }

        [EventTuning("_spawn_amount", SEMTemplateAttribute.EventTemplateType.Integer)]
        public int SpawnAmount { get; private set; }

        IEnumerable<string> IDownloadableContent.MandatoryDlcs
        {
            get 
            {
                // The iterator yields one lowercased name, built again on each enumeration. For
                // example, ShortName "Winter" gives "dlc_winter_character", and a null ShortName
                // gives "dlc__character".
                yield return ("DLC_" + (ShortName ?? string.Empty) + "_Character").ToLower();
            }
        }

        IEnumerable<string> IDownloadableContent.AdditionalDlcs
        {
            get 
            {
                // Follows the same pattern as the mandatory name but with a "_content" suffix, for
                // example "dlc_winter_content".
                yield return ("DLC_" + (ShortName ?? string.Empty) + "_Content").ToLower();
            }
        }

        public bool IsBattlePass => true;
        /// <summary>
        /// Built from ShortName without lowercasing, so "Winter" gives "UI.EventTitle_TLE_Winter".
        /// </summary>
        public string EventTitle => "UI.EventTitle_TLE_" + (ShortName ?? string.Empty);
        public string UIEventId => "Collection";
        public string ShowableCharacter => Rewarding.PremiumFeaturedReward.Reward.Id;
        /// <summary>
        /// The collectible tag is the tuned tile type itself, not the scoring's indicator tag.
        /// </summary>
        public string CollectibleTag => TileTypeToSpawn;
        /// <summary>
        /// Reports the scoring's unaccounted tokens, not a fixed one per level.
        /// </summary>
        public int CollectedAmountInLevel => Scoring.UnaccountedTokens;
        public bool IsEligibleForMultiplier => Scoring.IsEligibleForScoreMultiplier();
        public bool HasScoreMultiplier => Scoring.HasScoreMultiplier;
        /// <summary>
        /// This event has no theme or background assets, so it exposes an empty string and nulls.
        /// </summary>
        public string Theme => string.Empty;
        public IrisAssetPath EventStatusBg { get; } = null;
        public IrisAssetPath MainScreenBg { get; } = null;

        /// <summary>
        /// Read from the global config table on every access, so a config change takes effect
        /// without rebuilding the event.
        /// </summary>
        public override int RequiredLevel => GameApplication.Instance.World.GetGlobalComponent<ConfigDataTable>().Config.CollectionEventRequiredLevel;

        protected override void CopyProgressFrom(SocialEvent<TileCollectScoring, BattlePassRewarding> other)
        {
        }
        
         internal override GameTrackingComponent.IncomeSource GetTrackingIncomeSource()
        {
            return GameTrackingComponent.IncomeSource.BATTLE_PASS;
        }

        internal override GameTrackingComponent.TleType GetTrackingTleType()
        {
            return GameTrackingComponent.TleType.COLLECTION8MILLESTONE;
        }
        
        internal override int GetTrackingFinalScore()
        {
            // Final score equals the base score plus the claimed score from BattlePassRewarding.
            int score = base.GetTrackingFinalScore();
            score += Rewarding.GetClaimedScore();
            return score;
        }
       

    }
}
