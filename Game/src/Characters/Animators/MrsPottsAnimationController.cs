/*
 * Highlights the cluster, adjusts the safe area by two offsets, and sends a flyer to the cluster's
 * center. When the flyer arrives, an impact effect plays there, moved by ImpactFXPositionOffset.
 */
using Game.Utils;
using Ixtarex.Engine;
using Game.Characters.Animators.Decoration;
using Game.Scripts.CharacterSkills;
using Game.Characters.Utils;
using Game.Scripts.TapLogic;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/MrsPotts", false )]
    public class MrsPottsAnimationController : DecorableCharacterAnimationController
    {
        public Vector3 MagicOffsetTop { get; set; } = new Vector3( 0, -10, 0 );
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3( 0, 0, 0 );
        public Vector3 ImpactFXPositionOffset { get; set; } = Vector3.Zero;
        protected override void OnSkillClusterActivated_Base( Cluster cluster )
        {
            HighlightTiles( cluster );
            AxisBox3 safeArea = World.GetGlobalComponent<Scripts.Level>().SafeArea;
            // With the defaults, only the top edge moves, by -10 in Y; the bottom edge stays where
            // it is.
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetTop;
            SafeAreaMin = safeArea.MinEdge + MagicOffsetBottom;

            TargetDestinationAbsolute = cluster.GetCenter();

            // The lambda reads TargetDestinationAbsolute when the flyer finishes, not now. A
            // change made in between therefore moves the impact.
            StartFlyerFX( TargetDestinationAbsolute, () => StartImpactFX( TargetDestinationAbsolute + ImpactFXPositionOffset ));
        }
    }
}
