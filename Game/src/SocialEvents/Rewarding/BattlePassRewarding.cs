/*
 * Runs a two-track reward ladder for a social event: tuning supplies ordered milestone tiers, each
 * with a token cost, a free reward and a premium reward, and the save data keeps a claim count per
 * track. The event's scoring holds the unspent tokens. Tiers at or past the furthest claimed index
 * unlock in order while the score covers their summed costs. A Tier's claim callback deducts a
 * tier's cost once, from whichever track claims it first. The same object feeds the battle pass UI
 * through IBattlePassDataProvider and keeps its progress through IBattlePassSaveData. Bulk claims
 * grant rewards and report them to tracking, and a score listener raises the provider's
 * ShouldShowBattlePass flag when a new tier unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Components;
using Game.DataTables;
using Game.Rewards;
using Game.SaveData;
using Game.SideProgress;
using Game.SideProgress.BattlePass;
using Game.SocialEvents.TemplateReaders;
using Game.Tracking;
using Ixtarex.Engine;
using Newtonsoft.Json;

namespace Game.SocialEvents.Rewarding
{
    /// <summary>
    /// Opt-in serialization saves only the JsonProperty members (the state and claim fields below,
    /// plus the base MilestoneType); tuning members are filled from the event template instead.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BattlePassRewarding : EventRewarding, IBattlePassDataProvider, IBattlePassSaveData, IHasIrisAsset
    {
        /// <summary>
        /// One tier of the ladder, filled from a template entry; its position in Milestone is its
        /// tier index.
        /// </summary>
        public class MilestoneData : ISEMTemplateReadable
        {
            /// <summary>
            /// The cost of this tier alone, not a running total: the unlock loops subtract each
            /// tier's value in turn from the score.
            /// </summary>
            [SEMTemplate("_condition", SEMTemplateAttribute.EventTemplateType.Integer)]
            public int RequiredTokens { get; private set; }

            [SEMTemplate("_free_reward", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward))]
            public QuantifiedReward FreeReward { get; private set; }

            [SEMTemplate("_premium_reward", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward))]
            public QuantifiedReward PremiumReward { get; private set; }

            /// <summary>
            /// Fills the attributed properties from the token and always reports success.
            /// </summary>
            bool ISEMTemplateReadable.ParseFromSEM(Newtonsoft.Json.Linq.JToken jToken)
            {
                TemplateReader.Populate(jToken, this);
                return true;
            }
        }

        private const string k_EventCheckState = "EventCheckState";
        private const string k_IsPurchased = "IsBattlePassPurchased";
        private const string k_FreeClaimsCount = "FreeClaimsCount";
        private const string k_PremiumClaimsCount = "PremiumClaimsCount";

        /// <summary>
        /// Subscription to the event score's changes, held so RemoveGameListeners can dispose it.
        /// </summary>
        private IDisposable scoreChange;
        /// <summary>
        /// Snapshot of LastUnlockedItemIndex taken when listeners are added; OnScoreChanged
        /// compares against it and nothing in this class updates it afterwards.
        /// </summary>
        private int lastUnlockedTier;

        #region Serialized members
        /// <summary>
        /// Written as the enum member's name rather than its number.
        /// </summary>
        [JsonProperty(k_EventCheckState), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        private EventState EventCheckState { get; set; } = EventState.None;

        [JsonProperty(k_IsPurchased)]
        public bool IsPurchased { get; private set; }

        [JsonProperty(k_FreeClaimsCount)]
        public int FreeClaimsCount { get; private set; }

        [JsonProperty(k_PremiumClaimsCount)]
        public int PremiumClaimsCount { get; private set; }
        #endregion Serialized members

        #region Semt members
        [EventTuning("_short_name", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string ShortName { get; set; }

        [EventTuning("_free_featured_tier", SEMTemplateAttribute.EventTemplateType.Integer, typeof(int))]
        public int FreeFeaturedTier { get; private set; }

        [EventTuning("_free_featured_reward", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward), fallbackName: "_free_character_id")]
        public QuantifiedReward FreeFeaturedReward { get; private set; }

        [EventTuning("_premium_featured_tier", SEMTemplateAttribute.EventTemplateType.Integer, typeof(int))]
        public int PremiumFeaturedTier { get; private set; }

        [EventTuning("_premium_featured_reward", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(QuantifiedReward), fallbackName: "_extra_character_id")]
        public QuantifiedReward PremiumFeaturedReward { get; private set; }

        [EventTuning("_icon", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))]
        public IrisAssetPath IconName { get; private set; }

        [EventTuning("_theme", SEMTemplateAttribute.EventTemplateType.PlainText)]
        public string Theme { get; private set; }

        [EventTuning("_event_status_bg", SEMTemplateAttribute.EventTemplateType.SingleList, typeof(IrisAssetPath))]
        public IrisAssetPath EventStatusBg { get; private set; }

        [EventTuning("_passive_life_reward", SEMTemplateAttribute.EventTemplateType.Integer, typeof(int))]
        public int PassiveLifeReward { get; private set; }

        /// <summary>
        /// Tier order follows template order, and every index-based loop below depends on it.
        /// </summary>
        [Milestones("", SEMTemplateAttribute.EventTemplateType.AppendList, typeof(MilestoneData))]
        public List<MilestoneData> Milestone { get; private set; } = new List<MilestoneData>();
        #endregion Semt members

#region ICompletable
        /// <summary>
        /// Delegates to IsEventCompleted, so the event counts as complete once no next tier has a
        /// cost.
        /// </summary>
        public override bool IsCompleted => (this as IBattlePassDataProvider).IsEventCompleted();
#endregion ICompletable

#region IBattlePassDataProvider
        string IBattlePassDataProvider.Id => SocialEvent.Id;
        IBattlePassSaveData IBattlePassDataProvider.SaveData => this;
        string IBattlePassDataProvider.ActiveEventName => ShortName;
        /// <summary>
        /// Keeps the part of EventType before the first "Event", e.g. "HalloweenEvent" gives
        /// "Halloween"; EventType must contain "Event", otherwise Substring gets a length of -1 and
        /// throws.
        /// </summary>
        string IBattlePassDataProvider.UIEventId => SocialEvent.EventType.Substring(0, SocialEvent.EventType.IndexOf("Event"));

        QuantifiedReward IBattlePassDataProvider.FreeFeaturedReward => FreeFeaturedReward;
        QuantifiedReward IBattlePassDataProvider.PremiumFeaturedReward => PremiumFeaturedReward;
        /// <summary>
        /// Without a tuned icon, the name is built from ShortName, e.g. "icon_event_spring.png".
        /// </summary>
        string IBattlePassDataProvider.IrisEventIconName=> IconName?.AssetPath ?? $"icon_event_{ShortName}.png";
        int IBattlePassDataProvider.CollectedTokens => GetScoreSafe();
        int IBattlePassDataProvider.UnlockLevel => SocialEvent.RequiredLevel;

        /// <summary>
        /// Tokens left over after paying for every affordable tier from the furthest claimed index.
        /// Example: score 25, costs [10, 10, 10], no claims: 25 becomes 15, then 5, and 10 &gt; 5
        /// stops the loop, so 5 tokens count toward the third tier.
        /// </summary>
        int IBattlePassDataProvider.CollectedTokensForNextTier
        {
            get
            {
                int collectedTokensForNextTier = GetScoreSafe();

                // Tiers below the furthest claim on either track were already paid for, so their
                // costs are skipped.
                for (int i = Math.Max(FreeClaimsCount, PremiumClaimsCount); i < Milestone.Count; ++i)
                {
                    int requiredTokens = Milestone[i].RequiredTokens;

                    if (requiredTokens > collectedTokensForNextTier)
                    {
                        break;
                    }

                    collectedTokensForNextTier -= requiredTokens;
                }

                return collectedTokensForNextTier;
            }
        }

        /// <summary>
        /// The cost of the tier after the last unlocked one, or 0 when every tier is unlocked.
        /// </summary>
        int IBattlePassDataProvider.RequiredTokensForNextTier
        {
            get
            {
                int requiredTokensForNextTier = 0;
                int nextTierIndex = (this as IBattlePassDataProvider).LastUnlockedItemIndex + 1;

                if (nextTierIndex < Milestone.Count)
                {
                    requiredTokensForNextTier = Milestone[nextTierIndex].RequiredTokens;
                }

                return requiredTokensForNextTier;
            }
        }

        /// <summary>
        /// The highest unlocked tier index, or -1 when none is. Example: score 25, costs [10, 10,
        /// 10], no claims: 15, 5, then -5 at index 2 returns 1. A remainder of exactly 0 still
        /// counts as unlocked.
        /// </summary>
        int IBattlePassDataProvider.LastUnlockedItemIndex
        {
            get
            {
                int collectedTokensForNextTier = GetScoreSafe();

                for (int i = Math.Max(FreeClaimsCount, PremiumClaimsCount); i < Milestone.Count; ++i)
                {
                    collectedTokensForNextTier -= Milestone[i].RequiredTokens;

                    if (collectedTokensForNextTier < 0)
                    {
                        return i - 1;
                    }
                }

                // Reached when the score covers every remaining tier, or when the claims already
                // reach the end.
                return Milestone.Count - 1;
            }
        }

        DateTimeOffset IBattlePassDataProvider.EndTime => SocialEvent.EndTime;

        BattlePassType IBattlePassDataProvider.BattlePassType => BattlePassType.COLLECTION;

        /// <summary>
        /// The == true turns a missing component or running-event list into false.
        /// </summary>
        public bool IsEventRunning => GameApplication.Instance.World.GetGlobalComponent<SEMComponent>()?.RunningEvents?.Contains(SocialEvent) == true;

        EventState IBattlePassDataProvider.EventCheckState
        {
            get => EventCheckState;
            // Changes persist all save data and notify the server; setting the same value does
            // neither.
            set
            {
                if (value != EventCheckState)
                {
                    EventCheckState = value;
                    GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
                    NetworkMessager.SendEventCheckState(SocialEvent.Id, value.ToString());
                }
            }
        }

        /// <summary>
        /// Lazy: the score is read when enumeration starts, and each pass builds fresh Tier objects
        /// whose claim callbacks act on this instance.
        /// </summary>
        IEnumerable<Tier> IBattlePassDataProvider.Tiers
        {
            get
            {
                int collectedTokensForNextTier = GetScoreSafe();
                int firstToSaveIdx = Math.Max(FreeClaimsCount, PremiumClaimsCount);

                foreach (Tier tier in Milestone.Select(MilestoneToTier))
                {
                    // Claimed tiers leave the balance untouched, so they stay unlocked whatever
                    // the current score.
                    if (tier.Order >= firstToSaveIdx)
                    {
                        collectedTokensForNextTier -= Milestone[tier.Order].RequiredTokens;
                    }

                    // Example: score 15, costs [10, 10]: tier 0 leaves 5 and unlocks, while tier 1
                    // leaves -5 and stays locked.
                    if (collectedTokensForNextTier >= 0)
                    {
                        tier.Unlock(IsPurchased, FreeClaimsCount, PremiumClaimsCount);
                    }

                    yield return tier;
                }
            }
        }

        bool IBattlePassDataProvider.CanScheduleNotifications()
        {
            return !(this as IBattlePassDataProvider).IsEventCompleted();
        }

        void IBattlePassDataProvider.PurchaseBattlePass()
        {
            // Lives are granted before the purchase flag is set, so both are saved by the single
            // SerializeAll below.
            GainPassiveLifeReward();

            IsPurchased = true;
            GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
        }

        /// <summary>
        /// Stores the life amount and the event's end time in the economy's passive currency data,
        /// then grants that many lives at once with the battle pass income source.
        /// </summary>
        private void GainPassiveLifeReward()
        {
            if (PassiveLifeReward > 0)
            {
                LifeManager lifeManager = GameApplication.Instance.World.GetGlobalComponent<LifeManager>();
                Game.Components.Economy economy = GameApplication.Instance.World.GetGlobalComponent<Game.Components.Economy>();
                EconomySaveData.PassiveCurrencyData passiveCurrencyData = economy.SaveData.GetPassiveCurrencyData();

                passiveCurrencyData.PassiveLifeRewardAmount = PassiveLifeReward;
                passiveCurrencyData.PassiveLifeRewardEndTime = SocialEvent.EndTime;
                lifeManager.GainLife(CurrencyType.Life, PassiveLifeReward, (trackingArgs) => { trackingArgs.income_source = GameTrackingComponent.IncomeSource.TLE_PROGRESSBATTLEPASS; });
            }
        }

        /// <summary>
        /// Called by Select with the milestone's index, which becomes the tier's order.
        /// </summary>
        private Tier MilestoneToTier(MilestoneData milestoneData, int idx)
        {
            Tier tier = new Tier(idx);

            tier.FreeReward.QuantifiedReward = milestoneData.FreeReward;
            // Claiming advances the free count by one through the save-data setter, which also
            // deducts the tier's tokens. The server then gets the tier index with track 0 for free
            // and 1 for premium.
            tier.FreeReward.ClaimPressed = () =>
            {
                (this as IBattlePassSaveData).FreeRewardClaimLevel++;
                NetworkMessager.SendClaimMilestone(SocialEvent.Id, idx, 0);
            };

            tier.ExtraReward.QuantifiedReward = milestoneData.PremiumReward;
            tier.ExtraReward.ClaimPressed = () =>
            {
                (this as IBattlePassSaveData).ExtraRewardClaimLevel++;
                NetworkMessager.SendClaimMilestone(SocialEvent.Id, idx, 1);
            };

            return tier;
        }

        /// <summary>
        /// Also true when the next tier is configured with a cost of 0.
        /// </summary>
        bool IBattlePassDataProvider.IsEventCompleted()
        {
            return (this as IBattlePassDataProvider).RequiredTokensForNextTier == 0;
        }

        string IBattlePassDataProvider.TitleText => $"UI.EventTitle_TLE_{ShortName}";
#endregion Battlepass Dataprovider

#region IBattlePassSaveData
        bool IBattlePassSaveData.IsBattlePassPurchased => IsPurchased;
        int IBattlePassSaveData.FreeRewardClaimLevel
        {
            get => FreeClaimsCount;
            set
            {
                int decrementTokens = 0;

                for (int i = FreeClaimsCount; i < value; ++i)
                {
                    if (PremiumClaimsCount <= i)
                    {
                        decrementTokens += Milestone[i].RequiredTokens;
                    }
                }

                FreeClaimsCount = value;

                SocialEvent.GetScoring().SubtractScore(decrementTokens);
            }
        }

        int IBattlePassSaveData.ExtraRewardClaimLevel
        {
            get => PremiumClaimsCount;
            set
            {
                int decrementTokens = 0;

                // Mirrors the free setter: a tier already claimed on the free track costs nothing
                // again.
                for (int i = PremiumClaimsCount; i < value; ++i)
                {
                    if (FreeClaimsCount <= i)
                    {
                        decrementTokens += Milestone[i].RequiredTokens;
                    }
                }

                PremiumClaimsCount = value;

                SocialEvent.GetScoring().SubtractScore(decrementTokens);
            }
        }
#endregion IBattlePassSaveData

        /// <summary>
        /// Sum of the costs of every tier below the furthest claim on either track, i.e. the tokens
        /// already deducted. Example: costs [10, 20, 30] with counts 2 and 1 give 30.
        /// </summary>
        internal int GetClaimedScore()
        {
            int lastClaimedTier = GameMath.Max(FreeClaimsCount, PremiumClaimsCount);
            int score = Milestone.Select((MilestoneData md, int idx) => lastClaimedTier > idx ? md.RequiredTokens : 0).Sum();

            return score;
        }

        /// <summary>
        /// Carries saved state from another battle pass instance; other rewarding types leave this
        /// one unchanged.
        /// </summary>
        protected override void CopyProgressFrom(EventRewarding other)
        {
            if (other is BattlePassRewarding beCollectionRewarding)
            {
                EventCheckState = beCollectionRewarding.EventCheckState;

                IsPurchased = beCollectionRewarding.IsPurchased;

                FreeClaimsCount = beCollectionRewarding.FreeClaimsCount;
                PremiumClaimsCount = beCollectionRewarding.PremiumClaimsCount;
            }
        }

        public override bool HasUncheckedRewards()
        {
            // Reads the global battle pass component, not this instance's tiers.
            BattlePassDataProvider beProvider = GameApplication.Instance.World.GetGlobalComponent<BattlePassDataProvider>();

            return beProvider.ShouldShowBattlePass && !beProvider.HasAllFreeRewards();
        }

        /// <summary>
        /// Walks the free track from its first unclaimed tier, adding costs to a running total; a
        /// tier is yielded only while that total is strictly below score. Example: score 25, costs
        /// [10, 10, 10] give the first two rewards, while a score of 20 gives only the first.
        /// </summary>
        public IEnumerable<QuantifiedReward> UnclaimedFreeRewards(int score)
        {
            int reqTokens = 0;

            foreach (MilestoneData reward in Milestone.Skip(FreeClaimsCount))
            {
                reqTokens += reward.RequiredTokens;

                if (reqTokens < score)
                {
                    yield return reward.FreeReward;
                }
            }
        }

        /// <summary>
        /// Same walk for the premium track; it starts from the premium count alone and ignores free
        /// claims.
        /// </summary>
        public IEnumerable<QuantifiedReward> UnclaimedPremiumRewards(int score)
        {
            int reqTokens = 0;

            foreach (MilestoneData reward in Milestone.Skip(PremiumClaimsCount))
            {
                reqTokens += reward.RequiredTokens;

                if (reqTokens < score)
                {
                    yield return reward.PremiumReward;
                }
            }
        }

        /// <summary>
        /// Grants every reward the given score covers on both tracks, moves the counts past them,
        /// and reports the last claimed index per track. The counts are set directly, so unlike the
        /// claim callbacks no tokens are deducted from the score here.
        /// </summary>
        public void ClaimAllUnclaimedRewards(string Id, int score)
        {
            int freeCount = UnclaimedFreeRewards(score).Count();

            if (freeCount > 0)
            {
                // The rewards are granted before the count increases because the enumerable is
                // lazy and skips FreeClaimsCount tiers; raising the count first would grant later
                // tiers instead.
                ReceiveQuantifiedRewards(UnclaimedFreeRewards(score), GameTrackingComponent.IncomeCriteria.BATTLE_PASS_FREE_REWARD);
                FreeClaimsCount += freeCount;
                // Example: two free rewards claimed from a count of 0 report index 1.
                NetworkMessager.SendClaimMilestone(Id, FreeClaimsCount - 1, 0);
            }

            int premiumCount = UnclaimedPremiumRewards(score).Count();

            if (premiumCount > 0)
            {
                ReceiveQuantifiedRewards(UnclaimedPremiumRewards(score), GameTrackingComponent.IncomeCriteria.BATTLE_PASS_PREMIUM_REWARD);
                PremiumClaimsCount += premiumCount;
                NetworkMessager.SendClaimMilestone(Id, PremiumClaimsCount - 1, 1);
            }

            // Saves only when something was claimed.
            if (freeCount > 0 || premiumCount > 0)
            {
                GameApplication.Instance.World.GetGlobalComponent<PlayerSaveStorage>().SerializeAll();
            }
        }

        /// <summary>
        /// The sequence is enumerated once here and again in TrackRewards; with the lazy unclaimed
        /// lists both passes see the same tiers, because the claim counts change only after this
        /// returns.
        /// </summary>
        private void ReceiveQuantifiedRewards(IEnumerable<QuantifiedReward> quantifiedRewards, GameTrackingComponent.IncomeCriteria incomeCriteria)
        {
            RewardFacade rewardFacade = GameApplication.Instance.World.GetGlobalComponent<RewardFacade>();

            foreach (QuantifiedReward quantifiedReward in quantifiedRewards)
            {
                rewardFacade.Add(quantifiedReward);
            }
            TrackRewards(quantifiedRewards, incomeCriteria);
        }

        /// <summary>
        /// Builds one tracking event: gold amounts are summed, other currency types are ignored,
        /// and non-currency items fill numbered slots.
        /// </summary>
        private void TrackRewards(IEnumerable<QuantifiedReward> quantifiedRewards, GameTrackingComponent.IncomeCriteria incomeCriteria)
        {
            List<QuantifiedReward> nonCurrencyRewards = new List<QuantifiedReward>();
            int goldEarned = 0;

            foreach (QuantifiedReward quantifiedReward in quantifiedRewards)
            {
                if (quantifiedReward.Reward is Game.Components.Currency currency)
                {
                    switch (currency.Type)
                    {
                        case CurrencyType.Gold:
                            goldEarned += quantifiedReward.Amount;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    nonCurrencyRewards.Add(quantifiedReward);
                }
            }

            var itemIncomeArgs = new Tracking.DataClasses.CurrencyItemIncomeArgs();

            // Only the first six non-currency items are reported; empty slots get ITEM_INVALID and
            // 0, and any items beyond six are left out.
            itemIncomeArgs.item_name01 = nonCurrencyRewards.Count > 0 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[0].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount01 = nonCurrencyRewards.Count > 0 ? nonCurrencyRewards[0].Amount : 0;
            itemIncomeArgs.item_name02 = nonCurrencyRewards.Count > 1 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[1].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount02 = nonCurrencyRewards.Count > 1 ? nonCurrencyRewards[1].Amount : 0;
            itemIncomeArgs.item_name03 = nonCurrencyRewards.Count > 2 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[2].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount03 = nonCurrencyRewards.Count > 2 ? nonCurrencyRewards[2].Amount : 0;
            itemIncomeArgs.item_name04 = nonCurrencyRewards.Count > 3 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[3].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount04 = nonCurrencyRewards.Count > 3 ? nonCurrencyRewards[3].Amount : 0;
            itemIncomeArgs.item_name05 = nonCurrencyRewards.Count > 4 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[4].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount05 = nonCurrencyRewards.Count > 4 ? nonCurrencyRewards[4].Amount : 0;
            itemIncomeArgs.item_name06 = nonCurrencyRewards.Count > 5 ? TrackingHelperFunctions.GetItemName(nonCurrencyRewards[5].Reward.Id) : GameTrackingComponent.ItemName.ITEM_INVALID;
            itemIncomeArgs.item_amount06 = nonCurrencyRewards.Count > 5 ? nonCurrencyRewards[5].Amount : 0;
            itemIncomeArgs.gold_earned = goldEarned;
            itemIncomeArgs.progress_index = TrackingHelperFunctions.GetPlayerProgress();
            itemIncomeArgs.income_criteria = incomeCriteria;
            itemIncomeArgs.income_source = SocialEvent.GetTrackingIncomeSource(); 
            // When called from ClaimAllUnclaimedRewards, this reads the matching track's count
            // from before the claim.
            itemIncomeArgs.income_step = incomeCriteria == GameTrackingComponent.IncomeCriteria.BATTLE_PASS_FREE_REWARD ? FreeClaimsCount : PremiumClaimsCount;

            GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>().OnCurrencyItemIncomes(itemIncomeArgs);
        }

        protected override void AddGameListeners()
        {
            World world = GameApplication.Instance.World;

            if (world is object)
            {
                // The snapshot must come before subscribing, so the first score change compares
                // against the state at start.
                lastUnlockedTier = (this as IBattlePassDataProvider).LastUnlockedItemIndex;

                scoreChange = SocialEvent.GetScoring().ScoreChanged.Subscribe(OnScoreChanged);
            }
        }

        protected override void RemoveGameListeners()
        {
            World world = GameApplication.Instance.World;

            if (world is object)
            {
                scoreChange?.Dispose();
            }
        }

        /// <summary>
        /// Only ever sets the flag to true: it stays set once a tier above the snapshot unlocks,
        /// and nothing here clears it.
        /// </summary>
        private void OnScoreChanged(int score)
        {
            BattlePassDataProvider battlePassDataProvider = GameApplication.Instance.World.GetGlobalComponent<BattlePassDataProvider>();

            battlePassDataProvider.ShouldShowBattlePass = battlePassDataProvider.ShouldShowBattlePass || (this as IBattlePassDataProvider).LastUnlockedItemIndex > lastUnlockedTier;
        }
    }
}
