/*
 * While a TenLevelChallengeEvent runs, schedules the row to fire when the event scoring's life
 * cooldown ends, measured from the current local time. The scoring is read through an as-cast to
 * TrialBasedLevelCompleteScoring. It returns null when no event runs or no cooldown is set.
 */
using System;
using Game.Components.Notifications;
using Game.DataTables;
using Game.SocialEvents;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Game.SocialEvents.Scoring;
using Ixtarex.Engine;

namespace Game.Components.Notifications.Builders
{
    public class TLCLifeBuilder : INotificationDataBuilder
    {
        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            var battlePassEvent = GameApplication.Instance.World.GetGlobalComponent<Game.SocialEvents.SEMComponent>().RunningEvent<TenLevelChallengeEvent>();

            if (battlePassEvent != null)
            {
                var scoringMechanism = battlePassEvent.GetScoring() as TrialBasedLevelCompleteScoring;
                if (scoringMechanism.LifeCooldown != null)
                {
                    data.Offset = scoringMechanism.LifeCooldown.EndTime - DateTime.Now;
                    return data;
                }
            }
            
            return null;
        }
    }
}
