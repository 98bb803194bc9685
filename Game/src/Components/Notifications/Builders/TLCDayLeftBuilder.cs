/*
 * Schedules a reminder TimeToTrigger hours before the running TenLevelChallengeEvent ends; with 24
 * and an end 30 hours away, it fires in 6 hours. It returns null when no such event runs or that
 * moment is not after now. Otherwise it writes the offset into the passed row.
 */
using System;
using Game.Components.Notifications;
using Game.DataTables;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Engine;

namespace Game.Components.Notifications.Builders
{
    public class TLCDayLeftBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            var battlePassEvent = GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().RunningEvent<TenLevelChallengeEvent>();

            if (battlePassEvent != null)
            {
                var localNotificationOffset = NotificationUtil.GetNotificationOffsetFromEnd(DateTimeOffset.Now, battlePassEvent.EndTime, data);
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
