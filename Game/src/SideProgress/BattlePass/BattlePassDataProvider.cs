/*
 * Picks one battle-pass rewarding from the social event manager and exposes its tiers, tokens,
 * purchase state and rewards to callers. On start it subscribes to the manager's event streams so
 * that a provider is chosen when one appears and chosen again when the active one is removed.
 * Every property resolves the active provider afresh through its stored id, and an empty id
 * triggers a new choice. OnUpdate raises EventEnded once per chosen provider after its end time
 * passes. Setting the state to Ended claims every unlocked, unclaimed reward and keeps the
 * combined result in ClaimedEndRewards.
 */
using Game.DataTables;
using Game.Online;
using Game.Rewards;
using Game.SocialEvents;
using Game.SocialEvents.Rewarding;
using Game.Utils;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using static Game.Rewards.QuantifiedReward;

namespace Game.SideProgress.BattlePass
{
    public class BattlePassDataProvider : Component
    {
        public bool ShouldShowBattlePass { get; set; } = false;
        public List<QuantifiedReward> ClaimedEndRewards { get; private set; } = new List<QuantifiedReward>();

        private SEMComponent sem = null;
        /// <summary>
        /// Id of the chosen provider. Empty means none is chosen, so GetActiveProvider tries to
        /// choose again on each call.
        /// </summary>
        private string activeId = string.Empty;
        /// <summary>
        /// Stops EventEnded from firing more than once for the same provider. ResetActiveId clears
        /// it so the next provider can fire again.
        /// </summary>
        private bool endInvoked = false;
        private IDisposable disposables;

        private const string battlePassShopCategory = "BattlePass";

        public event EventHandler EventEnded;

        /// <summary>
        /// Falls back to the default value 0 when no provider is active.
        /// </summary>
        public BattlePassType BattlePassType => GetActiveProvider()?.BattlePassType ?? 0;
        public string ActiveEventName => GetActiveProvider().ActiveEventName;
        public QuantifiedReward FreeFeaturedReward => GetActiveProvider().FreeFeaturedReward;
        public QuantifiedReward PremiumFeaturedReward => GetActiveProvider().PremiumFeaturedReward;
        public string IrisEventIconName => GetActiveProvider().IrisEventIconName;
        public int CollectedTokens => GetActiveProvider().CollectedTokens;
        public int CollectedTokensForNextTier => GetActiveProvider().CollectedTokensForNextTier;
        public int RequiredTokensForNextTier => GetActiveProvider().RequiredTokensForNextTier;
        /// <summary>
        /// One below the last unlocked index, e.g. 5 gives 4.
        /// </summary>
        public int PreviousUnlockedItemIndex => GetActiveProvider().LastUnlockedItemIndex - 1;
        public int LastUnlockedItemIndex => GetActiveProvider().LastUnlockedItemIndex;
        public int UnlockLevel => GetActiveProvider().UnlockLevel;
        public bool IsBattlePassPurchased => GetActiveProvider()?.SaveData.IsBattlePassPurchased ?? false;
        /// <summary>
        /// Download readiness only applies to providers that implement IDownloadableContent; any
        /// other provider, and no provider at all, counts as ready.
        /// </summary>
        public bool IsContentReady => GetActiveProvider() is IDownloadableContent provider ? DownloadableContent.IsContentReady(provider) : true;
        public bool IsOfferReady => GetActiveProvider() is IDownloadableContent provider ? DownloadableContent.IsOfferReady(provider) : true;
        public bool IsEventActive => GetActiveProvider() != null;
        /// <summary>
        /// Started or Completed means the player has already opened the event, while NotStarted or
        /// Configured still needs the start screen.
        /// </summary>
        public bool IsEventCheckedByPlayer => EventState == EventState.Started || EventState == EventState.Completed;
        public bool IsStartedScreenRequired => EventState == EventState.NotStarted || EventState == EventState.Configured;
        public bool IsUnlocked => GameApplication.Instance.World.GetGlobalComponent<Game.Levels.LevelManager>().LevelsCompleted >= GetActiveProvider().UnlockLevel;
        public SideProgress.EventState EventState => GetActiveProvider().EventCheckState;
        /// <summary>
        /// Completion counts only the rewards the player can get: both tracks once purchased,
        /// otherwise just the free track.
        /// </summary>
        public bool IsEventCompleted => IsBattlePassPurchased ? HasAllRewards() : HasAllFreeRewards();
        public bool IsEventRunning => GetActiveProvider()?.IsEventRunning ?? false;
        private bool HasActiveId => !string.IsNullOrEmpty(activeId);

        public int GetBattlePassTierCount() => GetActiveProvider().Tiers.Count();
        public bool CanScheduleNotifications() => GetActiveProvider()?.CanScheduleNotifications() ?? false;
        public bool IsLastItem(int itemIndex) => itemIndex == GetActiveProvider().LastUnlockedItemIndex;
        /// <summary>
        /// With the default 31 tiers, the limit is reached once LastUnlockedItemIndex is 31 or
        /// more.
        /// </summary>
        public bool IsLimitReached() => LastUnlockedItemIndex >= GetBattlePassTierCount();
        public void PurchaseBattlePass() => GetActiveProvider().PurchaseBattlePass();
        public DateTimeOffset GetEventEndTime() => GetActiveProvider().EndTime;
        public Tier GetBattlePassTierAt(int itemIndex) => GetActiveProvider().Tiers.ElementAt(itemIndex);
        public int GetPremiumRewardOrder()
        {
            // Matches the featured premium reward to a tier by reward id and returns that tier's
            // Order, or -1 when no tier matches.
            var tier = GetActiveProvider().Tiers.Where(t => t.ExtraReward.QuantifiedReward.Reward.Id == PremiumFeaturedReward.Reward.Id).FirstOrDefault();
            return tier != null ? tier.Order : -1;
        }

        public override void OnStart()
        {
            sem = World.GetGlobalComponent<SEMComponent>();

            // The first subscription chooses a provider only while no id is held, so an update or
            // participation never replaces the current choice. The second chooses again only when
            // the active provider's event is removed, which can pick another provider or leave the
            // id empty.
            disposables = new CompositeDisposable
            {
                sem
                     .UpdatedSocialEvent
                     .Merge(sem.ParticipatedSocialEvent)
                     .Select(se => se.GetRewarding())
                     .OfType<IBattlePassDataProvider>()
                     .Where(provider => !HasActiveId)
                     .Subscribe(provider => ResetActiveId()),
                sem
                     .RemovedSocialEvent
                     .Select(se => se.GetRewarding())
                     .OfType<IBattlePassDataProvider>()
                     .Where(provider => provider.Id == activeId)
                     .Subscribe(provider => ResetActiveId())
            };
        }

        public override void OnStop()
        {
            // disposables is only assigned in OnStart, so the null check covers a stop that comes
            // without a start.
            disposables?.Dispose();
        }

        public override void OnUpdate()
        {
            if (!endInvoked)
            {
                var provider = GetActiveProvider();
                if (provider != null)
                {
                    // The provider's end time is compared with the TimeManager timestamp;
                    // endInvoked then blocks repeat firing until a new provider is chosen.
                    if (provider.EndTime < World.GetGlobalComponent<Components.TimeManager>().GetTimeStamp())
                    {
                        endInvoked = true;
                        EventEnded?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a provider first when no id is held, then looks the id up among the current
        /// providers. It returns null when none has that id.
        /// </summary>
        public IBattlePassDataProvider GetActiveProvider()
        {
            if (!HasActiveId)
            {
                ResetActiveId();
            }

            // Nothing is cached, so each call enumerates the manager's valid and postponed
            // rewardings again.
            var provider = GetProviders().FirstOrDefault(se => se.Id == activeId);

            return provider;
        }

        /// <summary>
        /// Returns the first item in the BattlePass shop category whose ItemType parses as a
        /// BattlePassItem, or null.
        /// </summary>
        public IapStoreItem GetIapItem()
        {
            return GameApplication.Instance
             .GetSystem<IAPManager>()
             .GetIapItems(battlePassShopCategory)
             .Where(i => BattlePassItem.Parse(i.ItemType) != null)
             .FirstOrDefault();
        }

        public Reward GetFirstUnclaimedReward()
        {
            return GetUnclaimedRewards()
                .FirstOrDefault();
        }

        public bool HasAllRewards()
        {
            // Checks every tier, locked ones included, on both the free and the premium track.
            return GetActiveProvider().Tiers
                .SelectMany(t => new Reward[] { t.FreeReward, t.ExtraReward })
                .All(r => r.State == RewardState.Claimed);
        }

        public bool HasAllFreeRewards()
        {
            return GetActiveProvider().Tiers
                .Select(t => t.FreeReward)
                .All(r => r.State == RewardState.Claimed);
        }

        /// <summary>
        /// State is written only when it changes. For Ended, rewards are claimed before the state
        /// is stored, so a second Ended call claims nothing.
        /// </summary>
        public void SetEventState(SideProgress.EventState state)
        {
            if (state == EventState.Ended)
            {
                if (GetActiveProvider().EventCheckState != state)
                {
                    ClaimedEndRewards.AddRange(ClaimUnclaimedRewards());
                    GetActiveProvider().EventCheckState = state;
                }
            }
            else
            {
                if (GetActiveProvider().EventCheckState != state)
                {
                    GetActiveProvider().EventCheckState = state;
                }
            }
        }

        private IReadOnlyList<QuantifiedReward> ClaimUnclaimedRewards()
        {
            // The query filters on State == Unlocked, and claiming changes that state.
            // Materialising first keeps the list from re-evaluating to empty partway through the
            // claim.
            var rewards = GetUnclaimedRewards()
                .ToList();

            return Claim(rewards);
        }

        private IEnumerable<Reward> GetUnclaimedRewards()
        {
            // Yields nothing when no provider is active. Otherwise it yields both rewards of every
            // unlocked tier that are in the Unlocked state.
            var rewards = GetActiveProvider()?
                .Tiers
                .Where(t => t.IsUnlocked)
                .SelectMany(t => new Reward[] { t.FreeReward, t.ExtraReward })
                .Where(r => r.State == RewardState.Unlocked) ?? Enumerable.Empty<Reward>();

            return rewards;
        }

        private IReadOnlyList<QuantifiedReward> Claim(List<Reward> rewards)
        {
            // Each reward is claimed first. Its quantified rewards are then merged with
            // CombineRewards, so repeated items come back as fewer entries.
            rewards.ForEach(r => r.Claim());

            var quantifiedRewards = rewards.Select(r => r.GetQuantifiedReward());
            var combinedQfReward = quantifiedRewards.CombineRewards();

            return combinedQfReward.ToList();
        }

        private void ResetActiveId()
        {
            // Clearing the flag lets EventEnded fire for whichever provider is chosen next.
            endInvoked = false;

            var livedRewardings = sem
                .ValidRewardings;

            var postponedRewardings = sem
                .PostponedEvents
                .Select(ev => ev.GetRewarding());

            // Valid rewardings come before postponed ones, so a live battle pass wins. If there is
            // none, the id becomes empty.
            var battlePassRewarding = livedRewardings
                .Concat(postponedRewardings)
                .OfType<IBattlePassDataProvider>()
                .FirstOrDefault();

            activeId = battlePassRewarding?.Id ?? string.Empty;
        }

        private IEnumerable<IBattlePassDataProvider> GetProviders()
        {
            // Uses the same sources and order as ResetActiveId, but yields lazily each time it is
            // enumerated.
            var livedRewardings = sem
                .ValidRewardings;

            var postponedRewardings = sem
                .PostponedEvents
                .Select(ev => ev.GetRewarding());

            var battlePassRewardings = livedRewardings
                .Concat(postponedRewardings)
                .OfType<IBattlePassDataProvider>();

            foreach (var provider in battlePassRewardings)
                yield return provider;
        }

        /// <summary>
        /// Marks the tier at the last unlocked index, or the one before it when opened from a
        /// level, but never the index equal to the tier count. For example, with last unlocked
        /// index 5, index 4 is locked from a level and index 5 otherwise.
        /// </summary>
        public bool ShouldShowLock(int itemIndex, bool openedFromLevel) => GetActiveProvider().LastUnlockedItemIndex == itemIndex + (openedFromLevel ? 1 : 0) && itemIndex != GetActiveProvider().Tiers.Count();

        /// <summary>
        /// Null unless the active provider is a BattlePassRewarding.
        /// </summary>
        public string ScoreIndicatorTag => (GetActiveProvider() as SocialEvents.Rewarding.BattlePassRewarding)?.SocialEvent.GetScoring().ScoreIndicatorTag;
    }
}
