/*
 * Base for actions that react when a tile is collected. It keeps at most one subscription to the
 * current tile's OnBeingCollected event, moving it when the tile changes and adding or removing it
 * on activation and deactivation.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
namespace Game.Scripts.TileActions.FlyerCreators
{
    public abstract class TileCollectingAction : Component
    {
        private Tile tile;

        public Tile Tile
        {
            get => tile;
            set
            {
                // The handler is removed from the old tile before the swap, so that tile no longer
                // triggers this action.
                ListenTileBeingCollected(false);
                tile = value;
                ListenTileBeingCollected(true);
            }
        }

        public override void OnActivate() => ListenTileBeingCollected(true);

        public override void OnDeactivate() => ListenTileBeingCollected(false);


        private void ListenTileBeingCollected(bool listen)
        {
            if (tile == null)
            {
                return;
            }
            
            // Removing first means that repeated subscribe calls, such as from both the setter and
            // OnActivate, leave exactly one handler.
            tile.OnBeingCollected -= OnBeingCollected;
            if (listen)
            {
                tile.OnBeingCollected += OnBeingCollected;
            }
        }

        protected abstract void OnBeingCollected(Tile tile);
    }
}
