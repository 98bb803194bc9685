/*
 * Schedules a refill notification for when a life-type currency reaches its absolute maximum. Rows
 * whose id contains TLE use action points and all others use lives. It returns null when no refill
 * is pending or the feature is blocked.
 */
using System;
using Game.Components.Notifications;
using Game.DataTables;
using Ixtarex.Engine;

namespace Game.Components.Notifications.Builders
{
    public class LifeBuilder : INotificationDataBuilder
    {
        World World => GameApplication.Instance.World;

        public NotificationData GetProperNotificationData(NotificationData data, NotificationController controller)
        {
            var currencyType = data.Id.Contains("TLE") ? CurrencyType.SideProgressActionPoint : CurrencyType.Life;
            
            if (currencyType == CurrencyType.SideProgressActionPoint && !controller.BattlePassData.CanScheduleNotifications())
            {
                return null;
            }
            
            var lifeManager = World.GetGlobalComponent<LifeManager>();

            if (lifeManager.HasInfiniteLives(currencyType))
            {
                return null;
            }

            var economy = World.GetGlobalComponent<Economy>();
            var lifeBalance = economy.GetBalance(currencyType);
            economy.TryGetData(currencyType, out var currencyData);
            // Lives queued to be lost on failure are subtracted, so the estimate counts them as
            // already spent.
            lifeBalance -= lifeManager.LoseLifeAtFailureQueue(currencyType);

            if (lifeBalance == currencyData.AbsoluteMaxLimit)
            {
                return null;
            }

            // The next unit arrives when the remaining timer ends, and each further one
            // GenerationTime seconds later. With max 5, balance 2, 1800 s per unit and 600 s left:
            // 600 + (5 - 3) × 1800 = 4200 s.
            var duration = lifeManager.GetRemainingTimeUntilLifeGeneration(currencyType) +
                           TimeSpan.FromSeconds((currencyData.AbsoluteMaxLimit - (lifeBalance + 1)) * currencyData.GenerationTime);

            if (duration <= TimeSpan.Zero)
            {
                return null;
            }

            data.Offset = duration;
            return data;
        }
    }
}
