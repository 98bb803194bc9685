/*
 * Flyer creator adder whose flyers also get a target position: the tile's start position shifted
 * by the camera parallax computed for that start.
 */
using Game.Flyer;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TileActions;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration.TileCollectingFlyerCreatorAdders
{
    [Component("Animations/CharacterAnimationControllerDecorators/TileCollectingFlyerCreatorAdder/Parallaxy")]
    public class Parallaxy : FlyerCreatorAdder
    {
        public ParallaxVector2 ParallaxVector2 { get; set; }

        protected override EventManager.FlyerParameters CreateFlyerParameters(Tile tile)
        {
            // The base sets the start, so start and target both derive from the same tile
            // position.
            var flyerParameters = base.CreateFlyerParameters(tile);
            // This replaces any target position the template carried.
            flyerParameters.TargetPosition = new FlyerPosition(GetFlyerTargetPosition(tile));
            return flyerParameters;
        }

        private Vector3 GetFlyerTargetPosition(Tile tile)
        {
            var flyerStartPosition = GetFlyerStartPosition(tile);
            var cameraParallax = ParallaxVector2?.CalculateParallax(flyerStartPosition);
            // With no parallax set, the target falls back to the tile's own position.
            return flyerStartPosition + (cameraParallax ?? Vector3.Zero);
        }
    }
}
