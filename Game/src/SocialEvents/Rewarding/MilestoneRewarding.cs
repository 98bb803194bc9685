/*
 * Milestone rewards for an event. The template supplies an ascending list of absolute score
 * thresholds, each with a list of rewards. Progress is derived live from the current score, while
 * the number of claimed milestones and a check state are persisted. Changing either of these saves
 * all player storage, and changing the check state also notifies the server. Claiming pays out
 * each reached but unclaimed milestone through RewardFacade, sends one tracking event per
 * milestone, and reports the last claimed index over the network. Progress, AllUnclaimedRewards
 * and ClaimedTokenCount all assume the thresholds are sorted, which ReadTemplate guarantees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Game.Components;
using Game.DataTables;
using Game.SideProgress;
using Game.SocialEvents;
using Game.Rewards;
using Ixtarex.Util;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Newtonsoft.Json;

namespace Game.SocialEvents.Rewarding
{
    /// <summary>
    /// A milestone rewarding is one where a set of rewards are available to be claimed through a series of milestones.
    /// The higher the milestone, the better are the rewards.
    /// The series of milestones are configured through the template that comes from the server.
    /// </summary>
    public class MilestoneRewarding : EventRewarding
    {
        // Json-defined constants
        private const string k_ClaimsCount = "ClaimsCount";
        /// <summary>
        /// These are the JSON property names under which the two persisted fields are saved.
        /// </summary>
        private const string k_EventCheckState = "EventCheckState";

        // Members
        // Json-stored

        public class MilestoneData : TemplateReaders.ISEMTemplateReadable
        {
            /// <summary>
            /// An absolute score threshold, since Progress compares it directly with the current
            /// score.
            /// </summary>
            [SEMTemplate("_condition", SEMTemplateAttribute.EventTemplateType.Integer, null, "sub.condition")]
            public int RequiredTokens { get; private set; }
            [SEMTemplate("_reward", SEMTemplateAttribute.EventTemplateType.MultiList, typeof(QuantifiedReward), "sub.award")]
            public List<QuantifiedReward> Reward { get; private set; }

            bool TemplateReaders.ISEMTemplateReadable.ParseFromSEM(Newtonsoft.Json.Linq.JToken jToken)
            {
                TemplateReaders.TemplateReader.Populate(jToken, this);
                return true;
            }
        }

        /// <summary>
        /// Defaults to an empty list, so the queries below return zero or empty results before a
        /// template is read.
        /// </summary>
        [Milestones("", SEMTemplateAttribute.EventTemplateType.AppendList, typeof(MilestoneData),
            null)]
        public IReadOnlyList<MilestoneData>  Milestone { get; private set; } = new List<MilestoneData>();

        /// <summary>
        /// The number of milestones already claimed, counted from the lowest threshold upward.
        /// </summary>
        [JsonProperty(k_ClaimsCount)]
        int claimsCount;
        public int ClaimsCount { get => claimsCount;
            protected set
            {
                // An unchanged value returns early, which skips a full save.
                if (claimsCount == value)
                    return;
                claimsCount = value;
                SerializePlayerSaveStorage();
            }
        }

        public int ClaimedTokenCount
        {
            get
            {
                // The threshold of the last claimed milestone. With thresholds 10, 25 and 50 and
                // two claims, this gives 25. With zero claims, index -1 gives null, so the result
                // is 0.
                return Milestone.ElementAtOrDefault(ClaimsCount - 1)?.RequiredTokens ?? 0;
            }
        }

        /// <summary>
        /// Saved as the enum member's name rather than its number.
        /// </summary>
        [JsonProperty(k_EventCheckState)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        EventState eventCheckState = EventState.None;

        public EventState EventCheckState
        {
            get { return eventCheckState; }
            set {
                // Unchanged values skip both the save and the network message.
                if (value == eventCheckState)
                    return;
                eventCheckState = value;
                SerializePlayerSaveStorage();                
                // Sent after the local save, with the state as its enum name.
                NetworkMessager.SendEventCheckState(SocialEvent.Id, value.ToString());
            }
        }

        // Not-Json-stored
        public IEnumerable<List<QuantifiedReward>> AllUnclaimedRewards => Milestone.Take(Progress).Skip(ClaimsCount).Select(ms => ms.Reward);

        public bool HasProgress
        {
            get { return Progress > 0; }
        }

        /// <summary>
        /// Counts the thresholds at or below the score read through GetScoreSafe(0). The sorted
        /// order means this also equals the index of the next unreached milestone.
        /// </summary>
        public int Progress => Milestone.Count(r => r.RequiredTokens <= GetScoreSafe(0));
        /// <summary>
        /// True when every threshold is reached. With no milestones, 0 equals 0, so this is true.
        /// </summary>
        public bool MaxProgressReached() => (Progress == Milestone.Count);

        // Methods

        internal override void ReadTemplate(Newtonsoft.Json.Linq.JToken template)
        {
            // Milestones are populated by the base template read, so sorting must come after it.
            base.ReadTemplate(template);
            // Ensure milestones are ordered & stable
            Milestone = Milestone.OrderBy(x => x.RequiredTokens).ToList();
        }

        /// <summary>
        /// Gets the number of tokens completed for the current milestone
        /// </summary>
        /// <returns>The token progress towards the given milestone.</returns>
        public int GetTokenProgressForMilestone(int milestone)
        {
            // Index 0 or below returns the raw score, and the last index returns the full segment
            // size. Any other index subtracts the previous threshold, without clamping. With
            // thresholds 10, 25 and 50 and a score of 18, milestone 1 gives 8, out of a segment of
            // 15.
            if (milestone <= 0)
                return SocialEvent.GetScoring().Score;
            else if (milestone == Milestone.Count)
                return GetRequiredTokenCountForMilestone(milestone);

            return SocialEvent.GetScoring().Score - Milestone.ElementAt(milestone - 1).RequiredTokens;
        }

        /// <summary>
        /// Gets the total number of tokens needed for the given milestone.
        /// </summary>
        /// <returns>The required token count for the given milestone.</returns>
        public int GetRequiredTokenCountForMilestone(int milestone)
        {
            // Gives the width of each segment between thresholds. With thresholds 10, 25 and 50,
            // index 0 gives 10, index 1 gives 15 and index 2 gives 25. Index 3, equal to Count,
            // repeats the final width of 25.
            if (milestone <= 0)
                return Milestone.ElementAt(0).RequiredTokens;
            else if (milestone == Milestone.Count)
                return Milestone.ElementAt(milestone - 1).RequiredTokens - Milestone.ElementAt(milestone - 2).RequiredTokens;

            return Milestone.ElementAt(milestone).RequiredTokens - Milestone.ElementAt(milestone - 1).RequiredTokens;
        }

        public void ClaimAllUnclaimedRewards()
        {
            // The guard prevents a network message when nothing is claimable.
            if (AllUnclaimedRewards.Any())
            {
                // Each milestone's reward list is granted and tracked separately.
                AllUnclaimedRewards.ForEach(ReceiveQuantifiedRewards);
                // The count is taken before the setter runs, so it still uses the old ClaimsCount.
                // The setter then saves storage.
                ClaimsCount += AllUnclaimedRewards.Count();
                // Sends the index of the last claimed milestone. For example, going from zero
                // claims to two sends 1.
                NetworkMessager.SendClaimMilestone(SocialEvent.Id, ClaimsCount - 1, 0);
            }
        }

        void ReceiveQuantifiedRewards(IEnumerable<QuantifiedReward> quantifiedRewards)
        {
            // Every reward in the list goes to RewardFacade before a single tracking event is sent
            // for the whole list.
            var rewardFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();
            foreach (QuantifiedReward qr in quantifiedRewards)
            {
                rewardFacade.Add(qr);
            }

            TrackRewards(quantifiedRewards);
        }

        void TrackRewards(IEnumerable<QuantifiedReward> quantifiedRewards)
        {
            // Gold amounts are summed and other currency types are not reported. Non-currency
            // rewards fill up to six item slots in order, and any beyond six are not reported. For
            // example, gold 100, gold 50 and item A ×2 give gold_earned 150 and slot 1 set to A
            // with amount 2.
            var otherQr = new List<QuantifiedReward>();
            int goldCount = 0;
            foreach (var qr in quantifiedRewards)
            {
                if (qr.Reward is Currency currency)
                {
                    switch (currency.Type)
                    {
                        case CurrencyType.Gold:
                            goldCount += qr.Amount;
                            break;
                    }
                }
                else
                {
                    otherQr.Add(qr);                    
                }
            }
            var args = new CurrencyItemIncomeArgs();
            
            // item
            args.item_name01 = otherQr.Count > 0 ? TrackingHelperFunctions.GetItemName(otherQr[0].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount01 = otherQr.Count > 0 ? otherQr[0].Amount : 0;
            args.item_name02 = otherQr.Count > 1 ? TrackingHelperFunctions.GetItemName(otherQr[1].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount02 = otherQr.Count > 1 ? otherQr[1].Amount : 0;
            args.item_name03 = otherQr.Count > 2 ? TrackingHelperFunctions.GetItemName(otherQr[2].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount03 = otherQr.Count > 2 ? otherQr[2].Amount : 0;
            args.item_name04 = otherQr.Count > 3 ? TrackingHelperFunctions.GetItemName(otherQr[3].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount04 = otherQr.Count > 3 ? otherQr[3].Amount : 0;
            args.item_name05 = otherQr.Count > 4 ? TrackingHelperFunctions.GetItemName(otherQr[4].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount05 = otherQr.Count > 4 ? otherQr[4].Amount : 0;
            args.item_name06 = otherQr.Count > 5 ? TrackingHelperFunctions.GetItemName(otherQr[5].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            args.item_amount06 = otherQr.Count > 5 ? otherQr[5].Amount : 0;

            args.gold_earned = goldCount;

            // progress
            args.progress_index = TrackingHelperFunctions.GetPlayerProgress();

            // other: event
            args.income_criteria = GameTrackingComponent.IncomeCriteria.TLE_MILESTONE_REWARD;
            args.income_source = SocialEvent.GetTrackingIncomeSource();
            // The step is the number of milestones reached now, not the claim index.
            args.income_step = Progress;
            GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(args);
        }

        protected override void CopyProgressFrom(EventRewarding other)
        {
            // Progress is copied only from another MilestoneRewarding; any other rewarding type is
            // ignored.
            var otherReward = other as MilestoneRewarding;
            if (otherReward == null)
                return;
            // Going through the property saves storage if the value changed. The check state is
            // assigned directly to its field, which skips the save and the network message.
            ClaimsCount = otherReward.ClaimsCount;
            eventCheckState = otherReward.eventCheckState;
        }

        public override bool HasUncheckedRewards()
        {
            // True while any reached milestone remains unclaimed.
            return AllUnclaimedRewards.Any();
        }

        /// <summary>
        /// Completion depends only on reaching every threshold, not on claiming the rewards.
        /// </summary>
        public override bool IsCompleted => MaxProgressReached();

        /// <summary>
        /// Serializes all of player save storage, not just this rewarding.
        /// </summary>
        private void SerializePlayerSaveStorage() => GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
    }
}
