/*
 * Registers pooled game-object templates with the world and raises each pool's minimum size. Ball
 * templates take PoolSizeForBalls and special templates take RoolSizeForSpecial. The pools touched
 * are kept so all of them can be cleaned when this component is destroyed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Game.Scripts
{
    [FastImpl]
    public class TilePool : Component
    {
        [Description("Pool size for normal balls.")]
        public int PoolSizeForBalls { get; set; } = 70;

        [Description("Pool size for special tiles, like powerups, sensitive items, objective items, etc")]
        public int RoolSizeForSpecial { get; set; } = 30;

        private List<GameObjectPool> pools = new List<GameObjectPool>();

        public override void OnStart()
        {
        }

        protected override void OnDestroy()
        {
            pools.ForEach(pool => pool.Clean());
        }

        private void InitPools(List<string> pooledBallTypes, List<string> pooledSpecialTypes)
        {
            foreach (var ballType in pooledBallTypes)
            {
                PrePool(ballType, PoolSizeForBalls);
            }

            foreach (var specialType in pooledSpecialTypes)
            {
                PrePool(specialType, RoolSizeForSpecial);
            }
        }

        private void PrePool(string templateName, int instancesToPrePool)
        {
            var pool = World.GetGameObjectPool(TObject.FromFile(templateName));
            // Adds rather than sets, so a template requested twice has its minimum raised twice.
            // With the defaults, a template listed once as a ball and once as special gets 70 + 30
            // = 100 more.
            pool.MinSize   += instancesToPrePool;
            pool.Mandatory =  true;
            pools.Add(pool);
        }

        enum TileTypes
        {
            Ball,
            Special
        }
    }
}
