/*
 * Inbox message kinds; Gift aliases TunaGift, and AlterDataCenter equals one.
 */
namespace Game.SaveData
{
    public enum InboxMessageType
    {
        TunaGift,
        Gift = TunaGift,
        AlterDataCenter
    }
}
