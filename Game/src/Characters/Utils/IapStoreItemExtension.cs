/*
 * Treats a store item as expired once the server-time remaining until its end time is zero or
 * less. The end time comes from the item's promotion end, or else from the IAP manager's campaign
 * end; if neither parses, the latest representable time is used.
 */
using System;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Game.Components;

namespace Game.Characters.Utils
{
    public static class IapStoreItemExtension
    {
        public static bool IsExpired(this IapStoreItem item)
        {
            // A null item yields a null string here, which fails to parse and so falls through to
            // the campaign end time.
            if (!DateTimeOffset.TryParse(item?.PromotionEndTime, out var endTime))
            {
                if (!DateTimeOffset.TryParse(GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.IAPManager>().CampaignEndTime, out endTime))
                {
                    endTime = DateTimeOffset.MaxValue;
                }
            }
            
            var timeRemaining = GameApplication.Instance.World.GetGlobalComponent<TimeManager>().GetRemainingServerTime(endTime);
            return timeRemaining <= TimeSpan.Zero;
        }
    }
}
