/*
 * Attaches a TileCollectingFlyerCreator to a tile, setting its tile and flyer parameters built
 * from the configured template with the start moved to the tile's world position.
 */
using Game.Flyer;
using Game.Scripts;
using Game.Scripts.Events;
using Game.Scripts.TileActions.FlyerCreators;
using Ixtarex.Engine;

namespace Game.Characters.Animators.Decoration.TileCollectingFlyerCreatorAdders
{
    [Component("Animations/CharacterAnimationControllerDecorators/TileCollectingFlyerCreatorAdder/FlyerParametered")]
    public class FlyerCreatorAdder : ComponentAdder<TileCollectingFlyerCreator>
    {
        public EventManager.FlyerParameters FlyerParameters { get; set; }

        protected override TileCollectingFlyerCreator AddComponent(Tile tile)
        {
            var tileCollectingVfxCreator = base.AddComponent(tile);

            tileCollectingVfxCreator.Tile = tile;
            tileCollectingVfxCreator.FlyerParameters = CreateFlyerParameters(tile);

            return tileCollectingVfxCreator;
        }

        /// <summary>
        /// Virtual so that subclasses such as Parallaxy can add fields, like a target position,
        /// after the start has been set.
        /// </summary>
        protected virtual EventManager.FlyerParameters CreateFlyerParameters(Tile tile) => new EventManager.FlyerParameters(FlyerParameters)
        {
            StartPosition = new FlyerPosition(GetFlyerStartPosition(tile))
        };

        /// <summary>
        /// Subclasses also call this to derive further positions from the same start.
        /// </summary>
        protected virtual Vector3 GetFlyerStartPosition(Tile tile) => tile.GameObject.WorldPosition;
    }
}
