/*
 * Collects the basket's own tile after CollectionDelay through a DelayedAction on the tile's game
 * object. Level is looked up on each access, and CollectionDelay is passed again to
 * Level.CollectTile.
 */
using Game.BoardElements;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.BasketWithBerriesMechanic.BasketWithBerriesComponents
{
    public class Collector
    {
        public Tile Tile { get; set; }
        public Time CollectionDelay { get; set; }

        private Level Level => GameApplication.Instance.World.GetGlobalComponent<Level>();

        public void Collect() => DelayedAction.AddComponent(Tile.GameObject, CollectionDelay, CollectImmediately);

        void CollectImmediately() => Level.CollectTile(Tile, CollectionDelay, ClusterProviderType.User);
    }
}
