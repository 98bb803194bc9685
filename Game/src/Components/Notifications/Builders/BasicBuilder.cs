/*
 * Turns the row's TimeToTrigger, read as whole hours, into its scheduling offset. For example, 5
 * becomes five hours. It returns the same data object.
 */
using System;
using Game.Components.Notifications;
using Game.DataTables;

namespace Game.Components.Notifications.Builders
{
    public class BasicBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            data.Offset = new TimeSpan(data.TimeToTrigger, 0, 0);
            return data;
        }
    }
}
