/*
 * Read-only display data for an event: title, UI id, collectible tag, character, amount collected
 * in the level, backgrounds, theme, and flags for multiplier eligibility, battle pass and offline
 * mode.
 */
namespace Game.SocialEvents
{
    public interface IShowableEventContent
    {
        string EventTitle { get; }
        string UIEventId { get; }
        string CollectibleTag { get; }
        string ShowableCharacter { get; }
        int CollectedAmountInLevel { get; }
        IrisAssetPath MainScreenBg { get; }
        IrisAssetPath EventStatusBg { get; }
        string Theme { get; }
        bool IsEligibleForMultiplier { get; }
        bool IsBattlePass { get; }
        bool IsOfflineEvent { get; }
    }
}
