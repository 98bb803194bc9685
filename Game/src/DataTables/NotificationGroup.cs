/*
 * Groups that notifications belong to, split by time, life, event and gift.
 */
namespace Game.DataTables
{
    public enum NotificationGroup
    {
        PlayerTimeNotification,
        LifeNotification,
        EventLifeNotification,
        EventTimeNotification,
        GiftNotification,
    }
}
