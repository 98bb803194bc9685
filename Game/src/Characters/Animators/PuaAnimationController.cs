/*
 * Highlights the cluster, widens or narrows the safe area by left and right offsets, and aims the
 * decorated skill at the world position of the cluster's first tile.
 */
using Game.Characters.Animators.Decoration;
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Pua", false )]
    public class PuaAnimationController : DecorableCharacterAnimationController
    {
        public Vector3 MagicOffsetLeft { get; set; } = new Vector3( 0, 0, 0 );
        public Vector3 MagicOffsetRight { get; set; } = new Vector3( 0, 0, 0 );
        protected override void OnSkillClusterActivated_Base( Cluster cluster )
        {
            HighlightTiles( cluster );

            AxisBox3 safeArea = World.GetGlobalComponent<Scripts.Level>().SafeArea;
            // The left offset moves the minimum corner and the right offset moves the maximum
            // corner. Both are zero by default.
            SafeAreaMin = safeArea.MinEdge + MagicOffsetLeft;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetRight;

            TargetDestinationAbsolute = cluster.FirstTile.GameObject.WorldPosition;
        }
    }
}
