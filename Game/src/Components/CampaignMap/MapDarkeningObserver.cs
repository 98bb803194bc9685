/*
 * Relays two EventManager events to OnUpdate between Start and Stop. Game start always triggers an
 * update, and a newly created main-menu map triggers one only after the game has been launched.
 */
using Game.Scripts.Events;
using Game.Tracking;
using Ixtarex.Engine;

namespace Game.Components.CampaignMap
{
    public class MapDarkeningObserver
    {
        public System.Action OnUpdate;
        
        private EventManager eventManager;
        private GameTrackingComponent gameTracker;
        
        /// <summary>
        /// Both globals are read once, here, so the observer must be built while GameApplication's
        /// world exists.
        /// </summary>
        public MapDarkeningObserver()
        {
            this.eventManager = GameApplication.Instance.World.GetGlobalComponent<EventManager>();
            this.gameTracker = GameApplication.Instance.World.GetGlobalComponent<GameTrackingComponent>();
        }
        
        /// <summary>
        /// Start and Stop are not guarded, so calling Start twice subscribes each handler twice and
        /// every update then fires twice.
        /// </summary>
        public void Start() => SetEnabled(true);
        public void Stop() => SetEnabled(false);

        private void SetEnabled(bool value)
        {
            if (value)
            {
                this.eventManager.MainMenuMapCreated += OnMapCreated;
                this.eventManager.OnGameStarted += OnGameStarted;
            }
            else
            {
                this.eventManager.MainMenuMapCreated -= OnMapCreated;
                this.eventManager.OnGameStarted -= OnGameStarted;
            }
        }

        private void OnMapCreated(Map map)
        {
            if (this.gameTracker.GameLaunched)
            {
                // After exiting the game, the map is destroyed. After it's created again, it will have
                // grayout off, even if the game was already started.
                TriggerUpdate();
            }
        }

        private void OnGameStarted() => TriggerUpdate();

        private void TriggerUpdate()
        {
            OnUpdate?.Invoke();
        }
    }
}
