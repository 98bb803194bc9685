/*
 * Given notification data and its controller, returns the NotificationData to use.
 */
using Game.DataTables;

namespace Game.Components.Notifications.Builders
{
    public interface INotificationDataBuilder
    {
        NotificationData GetProperNotificationData(NotificationData data, NotificationController controller);
    }
}
