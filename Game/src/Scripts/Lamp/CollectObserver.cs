/*
 * Keeps one global observer that asks its Collector to collect lamps when a stage transition
 * finishes, or when a collected cluster holds no lamp tile. The static Instance is set on create
 * and cleared on destroy. Event subscriptions are added in OnStart and removed in OnStop.
 */
using Game.Scripts.Destructible;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using System.Linq;
using Ixtarex.Aspects;

namespace Game.Scripts.Lamp
{
    public class CollectObserver : Component
    {
        /// <summary>
        /// Checked by CollectObserverCreator so that a second observer is not created while one
        /// exists.
        /// </summary>
        public static CollectObserver Instance { get; private set; } = null;
        
        private EventManager EventManager => World.GetGlobalComponent<EventManager>();

        private readonly Collector collector = new Collector();
        
        protected override void OnCreate() => Instance = this;
        
        public override void OnStart() => StartObserving(true);
        
        public override void OnStop() => StartObserving(false);

        protected override void OnDestroy() => Instance = null;
        
        private void StartObserving(bool listen)
        {
            if (listen)
            {
                EventManager.OnStageTransitionFinished += OnStageTransitionFinished;
                EventManager.OnClusterCollected += OnClusterCollected;
            }
            else
            {
                EventManager.OnStageTransitionFinished -= OnStageTransitionFinished;
                EventManager.OnClusterCollected -= OnClusterCollected;
            }
        }

        private void OnStageTransitionFinished(Stage stage)
        {
            collector.TryCollectLamps();
        }
        
        private void OnClusterCollected(Cluster cluster)
        {
            // A cluster that contains a lamp tile skips the check, so only collections of other
            // tiles trigger it.
            bool clusterAffectedByLamps = cluster.Any(HasLampComponent);
            if (clusterAffectedByLamps == false)
            {
                collector.TryCollectLamps();
            }
        }

        private bool HasLampComponent(IClusterElement clusterElement)
        {
            // The null-conditional chain yields false when the element or its tile is null, so
            // such elements never count as lamps.
            return clusterElement?.Tile?.GetComponent<Lamp>() != null;
        }
    }
}
