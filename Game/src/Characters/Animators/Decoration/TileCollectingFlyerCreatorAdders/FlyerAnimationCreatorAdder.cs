/*
 * Attaches a TileCollectingFlyerAnimationCreator to a tile and gives it flyer parameters built
 * from the configured template. The start is the tile's world position, and the end is either the
 * template's fixed end or an offset from that start. The configured VFX modifier's action is
 * appended to the flyer's modifier.
 */
using Game.Animation.FlyerAnimator;
using Game.Flyer;
using Game.Scripts;
using Game.Scripts.TileActions.FlyerCreators;
using Game.Scripts.VfxModifier;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration.TileCollectingFlyerCreatorAdders
{
    [Component("Animations/CharacterAnimationControllerDecorators/TileCollectingFlyerCreatorAdder/FlyerAnimationCreatorAdder")]
    public class FlyerAnimationCreatorAdder : ComponentAdder<TileCollectingFlyerAnimationCreator>
    {
        public FlyerParameters FlyerParameters { get; set; }

        public bool IsEndWorldPositionRelative { get; set; }

        public ReferenceContainer<IVfxModifier> FlyerModifier { get; set; }
        
        protected override TileCollectingFlyerAnimationCreator AddComponent(Tile tile)
        {
            var tileCollectingVfxCreator = base.AddComponent(tile);

            tileCollectingVfxCreator.Tile = tile;
            tileCollectingVfxCreator.FlyerParameters = CreateFlyerParameters(tile);

            return tileCollectingVfxCreator;
        }
        protected virtual FlyerParameters CreateFlyerParameters(Tile tile)
        {
            var flyerParameters = new FlyerParameters(FlyerParameters)
            {
                StartWorldPosition = new FlyerPosition(GetFlyerStartPosition(tile))
            };

            // When relative, the template's end is added to the start; for example an end of (0,
            // 2, 0) with a tile at (3, 1, 0) gives (3, 3, 0).
            flyerParameters.EndWorldPosition = IsEndWorldPositionRelative
                ? new FlyerPosition(FlyerParameters.EndWorldPosition + flyerParameters.StartWorldPosition)
                : FlyerParameters.EndWorldPosition;
            flyerParameters.FlyerModifier += FlyerModifier.Reference.Action;

            return flyerParameters;
        }

        /// <summary>
        /// Subclasses can override this to start the flyer somewhere other than the tile's own
        /// position.
        /// </summary>
        protected virtual Vector3 GetFlyerStartPosition(Tile tile) => tile.GameObject.WorldPosition;
    }
}
