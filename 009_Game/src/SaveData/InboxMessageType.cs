namespace Game.SaveData
{
    public enum InboxMessageType
    {
        Gift,
        TunaGift,
        AlterDataCenter
    }
}
