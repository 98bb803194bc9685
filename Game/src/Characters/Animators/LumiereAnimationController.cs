using Game.Scripts.Events;
using Game.Scripts.TapLogic;
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Scripts;
using Game.Scripts.Destructible;
using Ixtarex.Engine;

namespace Game.Characters.Animators
{
    /// <summary>
    /// Animation controller that applies a tiles fx during the skill user's skill.
    /// </summary>
    [Component( "Animations/CharacterAnimationController/Lumiere", false )]
    class LumiereAnimationController : CharacterAnimationController
    {
        /// <summary>
        /// Offset to the Z position of the tiles during fx.
        /// </summary>
        private const float tileZOffset = 2.5f;

        /// <summary>
        /// Fade in transition time for the tiles's shader effects
        /// </summary>
        private const float transitionTime = 0.5f;

        /// <summary>
        /// Time to fade off between 2 tiles's shader effects
        /// </summary>
        private const float targetFade = 2f;

        /// <summary>
        /// The list of affected tiles.
        /// </summary>
        private List<Tile> targetTiles = null;

        protected override void OnSkillClusterActivated( Cluster cluster )
        {
            // The base call runs first, and the tile Z changes below are applied after it.
            base.OnSkillClusterActivated( cluster );

            targetTiles = cluster.TilesInCluster.ToList();

            // The subscription is removed in OnSkillOver, so each activation listens for exactly
            // one skill end.
            EventManager em = World.GetGlobalComponent<EventManager>();
            em.OnSkillOver += OnSkillOver;

            foreach ( var tile in targetTiles )
            {
                var tileGameObject = tile.GameObject;
                DestructibleItem destructibleItem = tile.GetComponent<DestructibleItem>();
                // A null component gives null, which never equals 1, so those tiles keep using
                // their root object.
                if ( destructibleItem?.CurrentHealth == 1 )
                {
                    tileGameObject = tile.MeshObj; //Dirty-ish fix to make sure lantern always appear on top of ground

                    var item = tile.GetComponent<Container>()?.ItemToShow;
                    if ( item != null )
                    {
                        item.WorldPosition = item.WorldPosition.WithZ( tileZOffset );
                    }
                }
                // Raising Z lifts the tile, or its mesh when health is 1, above the ground during
                // the effect.
                tileGameObject.WorldPosition = tileGameObject.WorldPosition.WithZ( tileZOffset );
                tile.TileLightUp.LightUp( transitionTime, targetFade );
            }
        }

        /// <summary>
        /// End skill fx for tiles.
        /// </summary>
        private void OnSkillOver()
        {
            EventManager em = World.GetGlobalComponent<EventManager>();
            em.OnSkillOver -= OnSkillOver;

            foreach ( var tile in targetTiles )
            {
                // Tiles destroyed by the skill are skipped. Only the tile root object is reset to
                // Z 0, not the mesh or the shown item.
                if ( !tile.GameObject.IsNullOrDisposed() )
                {
                    tile.GameObject.WorldPosition = tile.GameObject.WorldPosition.WithZ( 0f );
                }
            }
            // Cleared so a later skill end cannot reset tiles from an older cluster.
            targetTiles = null;
        }
    }
}
