using Game.Components;
using Game.DataTables;
using Game.Labels;
using Game.Utils;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

using BitmapData = Ixtarex.Engine.UI.Flash.Display.BitmapData;

namespace UserInterface.Labels
{
    /// <summary>
    /// A LabelElementDisplayer for LabelTile.
    /// </summary>
    public class LabelTileDisplayer : LabelElementDisplayer
    {
        private readonly LabelTile labelTile;
        private readonly BdaeToBitmapDataCache bdaeToBitmapDataCache;

        // NOTE: bitmap is more than a single image, it contains the location/translation as well
        private Bitmap bitmap;
        private string cacheKey;

        /// <summary>
        /// Gets the LabelElement associated with the LabelElementDisplayer.
        /// </summary>
        public override LabelElement LabelElement => labelTile;

        /// <summary>
        /// Gets the DisplayObject to add to a DisplayObjectContainer.
        /// </summary>
        public override DisplayObject DisplayObject => bitmap;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="labelTile"></param>
        public LabelTileDisplayer(LabelTile labelTile)
        {
            this.labelTile = labelTile;

            bdaeToBitmapDataCache = Root.GetGlobalComponent<BdaeToBitmapDataCache>();
            bdaeToBitmapDataCache.OnCacheInvalidated += BdaeCacheInvalidated;

            UpdateBitmap();

            labelTile.PropertyChanged += LabelTilePropertyChanged;
        }

        private void UpdateBitmap()
        {
            // Dispose the old bitmap first so a lookup failure still drops it; on a missing item
            // the label keeps whatever bitmap reference was last set and no update is raised.
            bitmap?.Dispose();

            // If we failed to find the item data, don't do anything.
            ItemData itemData;
            // An unknown TileType yields null from the table lookup, so nothing is posted and the
            // label shows no new image.
            if ((itemData = FindItemData(labelTile.TileType)) == null)
                return;

            // We need to post it in order to have it done on the proper thread, i.e. the main thread.
            // Caching depends on this as well.
            GameApplication.Instance.World.Context.Post(() => UpdateBitmap(itemData));
        }

        private void UpdateBitmap(ItemData itemData)
        {
            if (labelTile == null)
                return;

            var filename = string.IsNullOrEmpty(itemData.RequirementIconOverride) ? itemData.MeshTemplate : itemData.RequirementIconOverride;
            // Requested at 128x128; the actual width and height are read back in CalculateScale,
            // so the scale stays correct if the cache returns another size.
            var bitmapData = bdaeToBitmapDataCache.GetBitmapData(filename, 128, 128);

            bitmap = new Bitmap(bitmapData, false) {Translation = CalculateTranslation(), Scale = CalculateScale(bitmapData)};

            // The key comes from MeshTemplate even when an icon override was used, so invalidation
            // is matched on the template name, not on the override filename.
            cacheKey = BdaeToBitmapDataCache.TemplateFilenameToKey(itemData.MeshTemplate);
            // Listeners are told only after bitmap and cacheKey are both set, so they never see a
            // half-built state.
            InvokeUpdated();
        }

        private Vector3 CalculateTranslation()
        {
            return new Vector3(labelTile.Offset, 0);
        }

        private Vector3 CalculateScale(BitmapData bitmapData)
        {
            var labelTileVector = new Vector2(labelTile.ImageWidth, labelTile.ImageHeight);
            var bitmapDataVector = new Vector2(bitmapData.Width, bitmapData.Height);

            // Per-axis ratio of label size to bitmap size, doubled. Example: a 64x64 label over a
            // 128x128 bitmap gives 64/128*2 = 1.0 on each axis.
            var scale = labelTileVector / bitmapDataVector * 2;

            return new Vector3(scale, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // Both handlers are removed here; without this the global cache would keep this
            // displayer alive and keep posting rebuilds for it.
            labelTile.PropertyChanged -= LabelTilePropertyChanged;
            bdaeToBitmapDataCache.OnCacheInvalidated -= BdaeCacheInvalidated;
            bitmap?.Dispose();
        }

        private ItemData FindItemData(string tileType)
        {
            var itemDataTabe = Root.GetGlobalComponent<ItemDataTable>();
            // TryGetValue leaves itemData null when the key is absent, which UpdateBitmap treats
            // as "not found".
            itemDataTabe.Items.TryGetValue(tileType, out var itemData);

            return itemData;
        }

        private void BdaeCacheInvalidated(string key, BitmapData oldData, BitmapData newData)
        {
            // Only the entry this label was built from triggers a rebuild; before the first build
            // cacheKey is null, so nothing matches.
            if (key == cacheKey)
            {
                // Invalidated from the no-thread, do on main thread just to be safe.
                GameApplication.Instance.World.Context.Post(UpdateBitmap);
            }
        }

        private void LabelTilePropertyChanged(Ixtarex.Engine.Component sender, string propertyName)
        {
            if (propertyName == nameof(LabelTile.TileType))
            {
                // TileType changed, rebuild the bitmap
                // Post it just for safety
                GameApplication.Instance.World.Context.Post(UpdateBitmap);
            }
            else
            {
                // The bitmap is not built yet (or the item data was not found).
                if (bitmap == null)
                    return;

                // A modification to the LabelData, update the translation and scale.
                bitmap.Translation = CalculateTranslation();
                // Reuses the bitmap's own data for the scale, so an offset or size change does not
                // touch the cache.
                bitmap.Scale = CalculateScale(bitmap.BitmapData);

                InvokeUpdated();
            }
        }
    }
}
