/*
 * Read-mostly view of one battle pass event for display and progress: identity and theming,
 * featured free and premium rewards, token counts toward the next tier, end time, type and tiers.
 * Only EventCheckState is writable here, and the three methods gate notifications, purchase the
 * pass and test completion. Saved state comes through IBattlePassSaveData, whose claim levels are
 * settable.
 */
using System;
using System.Collections.Generic;
using Game.Rewards;
using Game.SaveData;
using Game.SocialEvents;

namespace Game.SideProgress.BattlePass
{
    public interface IBattlePassDataProvider
    {
        string Id { get; }
        IBattlePassSaveData SaveData { get; }
        string ActiveEventName { get; }
        string UIEventId { get; }
        string TitleText { get; }
        string Theme { get; }
        IrisAssetPath EventStatusBg { get; }
        QuantifiedReward FreeFeaturedReward { get; }
        QuantifiedReward PremiumFeaturedReward { get; }
        string IrisEventIconName { get; }
        int CollectedTokens { get; }
        int UnlockLevel { get; }
        int CollectedTokensForNextTier { get; }
        int RequiredTokensForNextTier { get; }
        int LastUnlockedItemIndex { get; }
        DateTimeOffset EndTime { get; }
        BattlePassType BattlePassType { get; }
        EventState EventCheckState { get; set; }
        IEnumerable<Tier> Tiers { get; }
        bool IsEventRunning { get; }

        bool CanScheduleNotifications();
        void PurchaseBattlePass();
        bool IsEventCompleted();
    }
}
