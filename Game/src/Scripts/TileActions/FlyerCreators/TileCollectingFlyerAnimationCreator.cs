/*
 * When the watched tile is collected, it starts a flyer animation controller with parameters built
 * from the configured ones. A non-empty configured template name is kept; otherwise the template
 * comes from the item table entry for the tile's tag.
 */
using Game.Animation.FlyerAnimator;
using Game.DataTables;

namespace Game.Scripts.TileActions.FlyerCreators
{
    public class TileCollectingFlyerAnimationCreator : TileCollectingAction
    {
        public FlyerParameters FlyerParameters { get; set; }

        protected override void OnBeingCollected(Tile tile)
        {
            // Nothing is created until both the parameters and the tile are set.
            if (FlyerParameters == null || Tile == null)
            {
                return;
            }
            CreateFlyer();
        }

        private void CreateFlyer() => CreateFlyerAnimationController().StartFlyerFX();

        /// <summary>
        /// A fresh controller is built for each collection, and its flyer effect is started at
        /// once.
        /// </summary>
        private FlyerAnimationController CreateFlyerAnimationController() => new FlyerAnimationController { Parameters = CreateFlyerParameters() };

        /// <summary>
        /// A new parameters object is built from the configured one, with only the template name
        /// replaced.
        /// </summary>
        private FlyerParameters CreateFlyerParameters() => new FlyerParameters(FlyerParameters)
        {
            FlyerTemplateName = string.IsNullOrEmpty(FlyerParameters.FlyerTemplateName)
                    ? GetFlyerTemplate()
                    : FlyerParameters.FlyerTemplateName
        };

        private string GetFlyerTemplate()
        {
            ItemDataTable itemTable = World.GetGlobalComponent<ItemDataTable>();
            itemTable.Items.TryGetValue(Tile.Tag, out ItemData itemData);
            // If the tag is missing from the table, itemData stays null and the template name is
            // null.
            return itemData?.FlyerTemplate;
        }
    }
}
