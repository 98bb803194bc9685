/*
 * Highlights the cluster and sends one flyer to each of its tiles. When a flyer arrives, it plays
 * an impact effect that reports to OnFlyerEnd, and a pop effect from PopVfxTemplateName.
 */
using Game.Scripts.TapLogic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    [Component( "Animations/CharacterAnimationController/Minnie", false )]
    class MinnieAnimationController : CharacterAnimationController
    {
        public string PopVfxTemplateName { get; set; }

        protected override void OnSkillClusterActivated( Cluster cluster )
        {
            HighlightTiles( cluster );

            // Set before any flyer launches, from the cluster's own element count.
            FlyerCount = cluster.Count();
            foreach ( Scripts.Tile tile in cluster.TilesInCluster )
            {
                StartFlyerFX( tile, () =>
                {
                    StartImpactFX( tile, OnFlyerEnd );
                    PlayCustomPopVfx( tile, PopVfxTemplateName );
                } );
            }
        }
    }
}
