/*
 * Schedules a reminder TimeToTrigger hours before the battle-pass event end; with an end 26 hours
 * away and TimeToTrigger 24, it fires in 2 hours. It returns null unless the provider allows
 * scheduling, the row has localization parameters, and that moment is still in the future.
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
    public class TLEDayLeftBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            if (controller.BattlePassData.CanScheduleNotifications() && data.LocParameters.Any())
            {
                var localNotificationOffset = NotificationUtil.GetNotificationOffsetFromEnd(System.DateTimeOffset.Now, controller.BattlePassData.GetEventEndTime (), data);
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
