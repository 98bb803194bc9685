/*
 * Schedules a come-back reminder TimeToTrigger hours from now while a TenLevelChallengeEvent is
 * running. It returns null if no such event runs or if the reminder would land at or after the
 * event's end. Otherwise it writes the offset from GetNotificationOffsetFromNow into the passed
 * row.
 */
using System;
using Game.Components.Notifications;
using Game.DataTables;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Engine;

namespace Game.Components.Notifications.Builders
{
    public class TLCComeBackBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            var battlePassEvent = GameApplication.Instance.World.GetGlobalComponent<SEMComponent>().RunningEvent<TenLevelChallengeEvent>();

            if (battlePassEvent != null)
            {
                var localNotificationOffset = NotificationUtil.GetNotificationOffsetFromNow(DateTimeOffset.Now, battlePassEvent.EndTime, data);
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
