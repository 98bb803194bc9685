/*
 * Picks a point in the skill animation from the horizontal position of the cluster's first tile
 * within the offset safe area.
 */
using Game.Scripts;
using Game.Scripts.TapLogic;
using Game.Utils;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Pluto", false )]
    public class PlutoAnimationController : CharacterAnimationController
    {
        public Vector3 MagicOffsetLeft { get; set; } = new Vector3( 0, 0, 0 );
        public Vector3 MagicOffsetRight { get; set; } = new Vector3( 0, 0, 0 );

        protected override void OnSkillClusterActivated(Cluster cluster)
        {
            if ( CharacterSkill != null )
            {
                HighlightTiles( cluster );

                AxisBox3 safeArea = World.GetGlobalComponent<Scripts.Level>().SafeArea;
                SafeAreaMin = safeArea.MinEdge + MagicOffsetLeft;
                SafeAreaMax = safeArea.MaxEdge + MagicOffsetRight;

                // Maps the tile's X to 0..1 across the safe area. With min -100 and max 100, X =
                // 50 gives 0.75, and X values outside the area clamp to 0 or 1.
                ForcedTime = GameMathExtension.InvLerpClamped( SafeAreaMin.X, SafeAreaMax.X, cluster.FirstTile.GameObject.WorldPosition.X );
            }
        }
    }
}
