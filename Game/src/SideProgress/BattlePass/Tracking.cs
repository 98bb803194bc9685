/*
 * Reports a battle pass reward as a currency or item income. A Tracking built from a Reward wraps
 * it in TrackingData, and Track fills that data before passing it to the global
 * GameTrackingComponent.
 */
using Game.Rewards;
using Game.Tracking;
using Game.Tracking.DataClasses;
using Ixtarex.Engine;

namespace Game.SideProgress.BattlePass
{
    public class Tracking
    {
        private readonly TrackingData trackingData;

        public Tracking(TrackingData trackingData)
        {
            this.trackingData = trackingData;
        }

        public Tracking(Reward reward) : this(new TrackingData(reward))
        {
        }

        public void Track()
        {
            // Must run before reporting, because the TrackingData constructor only stores the
            // reward.
            trackingData.Init();
        
            GameTrackingComponent gameTracking = GetGameTrackingComponent();
            gameTracking.OnCurrencyItemIncomes(trackingData);
        }

        private GameTrackingComponent GetGameTrackingComponent()
        {
            return GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>();
        }
    }
}
