/*
 * When the watched tile is collected, it asks the global EventManager to create a flyer with
 * parameters built from the configured ones. A non-empty configured template filename is kept;
 * otherwise it is looked up in the item table by the tile's tag.
 */
using Game.DataTables;
using Game.Scripts.Events;

namespace Game.Scripts.TileActions.FlyerCreators
{
    public class TileCollectingFlyerCreator : TileCollectingAction
    {
        public EventManager.FlyerParameters FlyerParameters { get; set; }

        protected override void OnBeingCollected(Tile tile)
        {
            // Collection is ignored until both the parameters and the tile are set.
            if (FlyerParameters == null || Tile == null)
            {
                return;
            }
            CreateFlyer();
        }

        private void CreateFlyer()
        {
            EventManager.FlyerParameters parameters = CreateFlyerParameters();

            EventManager eventManager = World.GetGlobalComponent<EventManager>();
            // If there is no EventManager or no CreateFlyer handler, no flyer is made; the second
            // argument is always null.
            eventManager?.CreateFlyer?.Invoke(parameters, null);
        }

        /// <summary>
        /// The template filename is the only field replaced on the new parameters object.
        /// </summary>
        private EventManager.FlyerParameters CreateFlyerParameters() => new EventManager.FlyerParameters(FlyerParameters) { TemplateFilename = string.IsNullOrEmpty(FlyerParameters.TemplateFilename) ? GetFlyerTemplate() : FlyerParameters.TemplateFilename };

        private string GetFlyerTemplate()
        {
            ItemDataTable itemTable = World.GetGlobalComponent<ItemDataTable>();
            itemTable.Items.TryGetValue(Tile.Tag, out ItemData itemData);
            // An unknown tag yields a null template filename.
            return itemData?.FlyerTemplate;
        }
    }
}
