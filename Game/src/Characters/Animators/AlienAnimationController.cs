/*
 * Handles skill cluster activation through the decorable controller's base hook. It highlights the
 * tiles, shifts the level's safe area by left and right offsets, and aims at the cluster's center
 * rather than at a single tile.
 */
using Game.Characters.Animators.Decoration;
using Game.Characters.Utils;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.TapLogic;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    [Component("Animations/CharacterAnimationController/Alien")]
    public class AlienAnimationController : DecorableCharacterAnimationController
    {
        protected override void OnSkillClusterActivated_Base(Cluster cluster)
        {
            HighlightTiles(cluster);

            AxisBox3 safeArea = World.GetGlobalComponent<Level>().SafeArea;
            SafeAreaMin = safeArea.MinEdge + MagicOffsetLeft;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetRight;

            TargetDestinationAbsolute = cluster.GetCenter();
        }

        /// <summary>
        /// Both offsets default to zero, which leaves the safe area equal to the level's.
        /// </summary>
        public Vector3 MagicOffsetLeft { get; set; } = new Vector3(0.0f, 0.0f, 0.0f);
        public Vector3 MagicOffsetRight { get; set; } = new Vector3(0.0f, 0.0f, 0.0f);
    }
}
