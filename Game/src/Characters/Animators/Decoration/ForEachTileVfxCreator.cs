/*
 * Spawns one delayed VFX at the world position of each tile in an activated cluster, using the
 * inherited template, delay, offset and modifier.
 */
using Game.Scripts.TapLogic;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters.Animators.Decoration
{
    [Component("Animations/CharacterAnimationControllerDecorators/ForEachTileVfxCreator")]
    public class ForEachTileVfxCreator : VfxCreator
    {
        public override void OnSkillClusterActivated(Cluster cluster) =>
            cluster.ForEach(CreateDelayedVfx);

        /// <summary>
        /// This is virtual so subclasses can vary the delay per tile; the tile position is read
        /// when the delay elapses.
        /// </summary>
        public virtual void CreateDelayedVfx(IClusterElement clusterElement) =>
            CreateDelayedVfx(() => clusterElement.Tile.GameObject.WorldPosition);
    }
}
