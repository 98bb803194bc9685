/*
 * Ignores the passed row and schedules the table's GiftAvailable entry at the stored daily-login
 * time, measured from now. It returns null if that entry is absent, the time is the MinValue
 * sentinel, or the time has passed. SingleOrDefault throws if the table holds two such entries.
 */
using System;
using System.Linq;

namespace Game.Components.Notifications.Builders
{
    public class DailyLoginBuilder : INotificationDataBuilder
    {
        const string giftID = "GiftAvailable";

        public Game.DataTables.NotificationData GetProperNotificationData(Game.DataTables.NotificationData data, Game.Components.Notifications.NotificationController controller)
        {
            var currentData = controller.NotificationData.Where(x => x.Id == giftID).SingleOrDefault();
            var scheduledTime = controller.CacheData.DailyLoginNotificationTime;
            var now = DateTime.Now;

            if (currentData != null && scheduledTime != DateTimeOffset.MinValue && scheduledTime > now)
            {
                currentData.Offset = scheduledTime - now;
                return currentData;
            }

            return null;
        }
    }
}
