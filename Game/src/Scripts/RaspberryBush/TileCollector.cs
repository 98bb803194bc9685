/*
 * Schedules collection of the bush's tile after CollectionDelay. A DelayedAction on the tile's
 * game object clears Indestructible and then asks the world's Level to collect the tile, passing
 * the same delay and the cluster provider type through.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Time = Ixtarex.Engine.Time;

namespace Game.Scripts.RaspberryBush
{
    public class TileCollector
    {
        public Tile Tile { get; set; }
        public Time CollectionDelay { get; set; }

        public void CollectTile(ClusterProviderType clusterProviderType)
        {
            DelayedAction.AddComponent(Tile.GameObject, CollectionDelay, () =>
            {
                var world = GameApplication.Instance.World;
                var level = world.GetGlobalComponent<Level>();

                // Indestructible is cleared before the level is asked to collect the tile.
                Tile.Indestructible = false;
                level.CollectTile(Tile, CollectionDelay, clusterProviderType);
            });
        }
    }
}
