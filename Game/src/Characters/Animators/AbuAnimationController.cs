/*
 * On skill cluster activation, highlights the cluster's tiles, sets the safe area to the level's
 * safe area shifted by two adjustable offsets, and aims the animation at the world position of the
 * cluster's first tile.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Abu")]
    public class AbuAnimationController : CharacterAnimationController
    {
        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            HighlightTiles(cluster);

            AxisBox3 safeArea = World.GetGlobalComponent<Level>().SafeArea;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetTop;
            SafeAreaMin = safeArea.MinEdge + MagicOffsetBottom;

            TargetDestinationAbsolute = cluster.FirstTile.GameObject.WorldPosition;
        }

        public Vector3 MagicOffsetTop { get; set; } = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// By default only the bottom edge moves, so a level min Y of 100 becomes 70.
        /// </summary>
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3(0.0f, -30.0f, 0.0f);
    }
}
