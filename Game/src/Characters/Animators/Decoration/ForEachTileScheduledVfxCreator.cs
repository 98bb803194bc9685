/*
 * Spawns a VFX on every tile of an activated cluster, giving each tile its own start delay along
 * the configured direction. Activation stores the cluster's tiles before the base class walks the
 * elements, because the delay calculation needs the whole tile set. Each tile's delay is then
 * subtracted from VfxDuration, so the modifier makes every tile's VFX end at the same time.
 */
using System.Collections.Generic;
using Game.CharacterSkills;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Game.Scripts.VfxModifier;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/ForEachTileScheduledVfxCreator")]
    public class ForEachTileScheduledVfxCreator : ForEachTileVfxCreator
    {
        /// <summary>
        /// This starts empty, so a delay can be calculated even before any cluster has been
        /// activated.
        /// </summary>
        private IEnumerable<Tile> affectedTiles = System.Linq.Enumerable.Empty<Tile>();

        public Time VfxCreationDuration { get; set; }

        public Time VfxDuration { get; set; }

        public SkillDirection Direction { get; set; }

        public override void OnSkillClusterActivated(Cluster cluster)
        {
            // This must be assigned before calling base, which calls CreateDelayedVfx for each
            // element and so reads affectedTiles.
            affectedTiles = cluster.TilesInCluster;
            base.OnSkillClusterActivated(cluster);
        }

        public override void CreateDelayedVfx(IClusterElement clusterElement)
        {
            var tile = clusterElement.Tile;
            var triggerDelay = CalculateTileActionDelay(tile);
            // For example, a VfxDuration of 1.0 s and a tile delay of 0.3 s leave 0.7 s for the
            // idle modifier, so a later-starting tile finishes with the earlier ones.
            var remainingVfxDuration = VfxDuration - triggerDelay;
            var durationModifier = new IdleDurationModifier(remainingVfxDuration);
            CreateDelayedVfx(() => tile.GameObject.WorldPosition, triggerDelay, durationModifier);
        }

        /// <summary>
        /// A new ActionDelayCalculator is built for each tile from VfxDelay as the tile offset,
        /// VfxCreationDuration, Direction and the stored cluster tiles.
        /// </summary>
        public Time CalculateTileActionDelay(Tile tile) =>
            new ActionDelayCalculator
                {
                    TileActionOffset = VfxDelay,
                    TileActionDuration = VfxCreationDuration,
                    Direction = Direction,
                    AffectedTiles = affectedTiles
                }
                .CalculateActionDelay(tile);
    }
}
