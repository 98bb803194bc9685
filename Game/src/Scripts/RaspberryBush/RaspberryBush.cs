/*
 * Handles hits on a raspberry bush. Each hit advances the animation and spawns on every
 * SpawnCount-th hit. Once the hit count reaches LevelEditorData.SpawnTotal, the bush removes
 * itself and hands the tile to TileCollector. OnStart must run before any hit, because Spawn
 * relies on the spawner that Init builds.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Scripts.RaspberryBush
{
    public class RaspberryBush : Component, IHittable
    {
        private int hitCount = 0;

        [Aspects.FastAccessAccessor]
        public AnimationController AnimationController { get; set; }
        [Aspects.FastAccessAccessor]
        public Spawner Spawner { get; set; }
        [Aspects.FastAccessAccessor]
        public TileCollector TileCollector { get; set; }
        [Aspects.FastAccessAccessor]
        public LevelEditorData LevelEditorData { get; set; }
        [Aspects.FastAccessAccessor]
        public Initializer Initializer { get; set; }


        /// <summary>
        /// With SpawnCount 4, hits 4, 8 and 12 spawn, while hits 1 to 3 do not.
        /// </summary>
        [Aspects.FastAccessAccessor] private bool CanSpawn => hitCount % Spawner.SpawnCount == 0;
        /// <summary>
        /// With SpawnTotal 8 and SpawnCount 4, the eighth hit both spawns and collects, since both
        /// checks run in the same call.
        /// </summary>
        [Aspects.FastAccessAccessor] private bool CanBeCollected => hitCount >= LevelEditorData.SpawnTotal;


        public override void OnStart()
        {
            Spawner.Init();
        }

        public void Hit(ClusterProviderType clusterProviderType)
        {
            hitCount++;
            AnimationController.SetNextAnimationClip();

            if (CanSpawn)
            {
                Spawner.Spawn();
            }

            if (CanBeCollected)
            {
                GameObject.RemoveComponent(this);
                TileCollector.CollectTile(clusterProviderType);
            }
        }
    }
}
