/*
 * Defines a bitmap that, once on the stage, requests bitmap data for a template from a global
 * BdaeToBitmapDataCache at the parent's current size and then centres itself. Loading runs without
 * being awaited. While on the stage, it also swaps in new data whenever the cache reports that
 * this template's entry was invalidated.
 */
using System.Threading.Tasks;
using Game.Components;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Util;

namespace UserInterface
{
    public class BdaeToTexture : Bitmap 
    {
        private readonly string template;

        private BdaeToBitmapDataCache bdaeToBitmapDataCache;

        /// <summary>
        /// Starts with no bitmap data; it appears only after LoadBitmap completes.
        /// </summary>
        public BdaeToTexture(string template, DisplayObjectContainer parent) : base(null)
        {
            AddedToStage += BdaeToTexture_AddedToStage;
            RemovedFromStage += BdaeToTexture_RemovedFromStage;

            this.template = template;
            parent.AddChild(this);
        }

        private void BdaeToTexture_AddedToStage(object sender, System.EventArgs e)
        {
            // The handler detaches itself, so a later re-add neither reloads nor subscribes to
            // invalidation again.
            AddedToStage -= BdaeToTexture_AddedToStage;
            bdaeToBitmapDataCache = Root.GetGlobalComponent<BdaeToBitmapDataCache>();

            MoreAsync.FireAndForgetTask(LoadBitmap());
            bdaeToBitmapDataCache.OnCacheInvalidated += BdaeToBitmapDataCache_OnCacheInvalidated;
        }

        private async Task LoadBitmap()
        {
            // The parent size is read before the await. The cache receives truncated ints, for
            // example 120.7 becomes 120, while Width keeps 120.7.
            var parentWidth = Parent.Width;
            var parentHeight = Parent.Height;
            // The cache lookup runs through the world context's PostAsync, and the result is
            // assigned after it completes.
            BitmapData = await Root.Instance.Stage.World.Context.PostAsync(() => bdaeToBitmapDataCache.GetBitmapData(template, (int) parentWidth, (int) parentHeight));
            Width = parentWidth;
            Height = parentHeight;
            NormalizedPivot = new Vector2(0.5f, 0.5f);
            // Offsets by the pivot derived from the centred NormalizedPivot.
            Translation = new Vector3(-Pivot.X, -Pivot.Y, 0);
        }

        private void BdaeToTexture_RemovedFromStage(object sender, System.EventArgs e)
        {
            bdaeToBitmapDataCache.OnCacheInvalidated -= BdaeToBitmapDataCache_OnCacheInvalidated;
        }

        private void BdaeToBitmapDataCache_OnCacheInvalidated(string key, BitmapData oldData, BitmapData newData)
        {
            // Converts the template to the cache's key form so that only invalidations for this
            // template replace the bitmap.
            var cacheKey = BdaeToBitmapDataCache.TemplateFilenameToKey(template);
            if (key == cacheKey)
            {
                BitmapData = newData;
            }
        }
    }
}
