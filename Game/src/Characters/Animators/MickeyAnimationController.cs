/*
 * Plays this character's skill as a flyer followed by an impact effect. Both are placed at the
 * cluster's first tile, with X set to 0. Before that, the skill area becomes the target when the
 * skill has an area of effect, and the safe area is shifted by two offsets.
 */
using Game.Utils;
using Ixtarex.Engine;
using Game.Characters.Animators.Decoration;
using Game.Scripts.TapLogic;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Mickey", false )]
    public class MickeyAnimationController : DecorableCharacterAnimationController
    {
        public Vector3 MagicOffsetTop { get; set; } = new Vector3( 0, -10, 0 );
        public Vector3 MagicOffsetBottom { get; set; } = new Vector3( 0, -10, 0 );
        protected override void OnSkillClusterActivated_Base( Cluster cluster )
        {
            if ( CharacterSkill != null)
            {
                HighlightTiles( cluster );
                UpdateSafeAreas();

                // Without an area of effect, the target destination keeps its previous value.
                TargetDestinationAbsolute = HasAreaOfEffect() ? GetSkillAreaWorldPosition() : TargetDestinationAbsolute;

                Vector3 vfxWorldPosition = cluster.FirstTile.GameObject.WorldPosition.WithX( 0 );
                StartFlyerFX( vfxWorldPosition, () => StartImpactFX( vfxWorldPosition) );
            }
        }

        private void UpdateSafeAreas()
        {
            // Both default offsets are (0, -10, 0), which moves the whole safe box down 10 units
            // in Y.
            AxisBox3 safeArea = World.GetGlobalComponent<Scripts.Level>().SafeArea; 
            SafeAreaMin = safeArea.MinEdge + MagicOffsetTop;
            SafeAreaMax = safeArea.MaxEdge + MagicOffsetBottom;
        }
    }
}
