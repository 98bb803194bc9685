/*
 * Schedules a come-back reminder TimeToTrigger hours from now, checked against the battle-pass
 * event end time. It returns null unless the provider allows scheduling, the row has at least one
 * localization parameter, and the reminder lands before the end. Otherwise it writes the offset
 * into the passed row.
 */
using System.Linq;
using Game.Components.Notifications;
using Game.DataTables;
using Game.SideProgress.BattlePass;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Engine;

namespace Game.Components.Notifications.Builders
{
    public class TLEComeBackBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            if (controller.BattlePassData.CanScheduleNotifications() && data.LocParameters.Any())
            {
                var localNotificationOffset = NotificationUtil.GetNotificationOffsetFromNow(System.DateTimeOffset.Now, controller.BattlePassData.GetEventEndTime(), data);
                if (localNotificationOffset.HasValue && localNotificationOffset.HasValue)
                {
                    data.Offset = localNotificationOffset.Value;
                    return data;
                }
            }

            return null;
        }
    }
}
