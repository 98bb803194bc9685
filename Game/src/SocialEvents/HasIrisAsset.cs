/*
 * Extensions that find asset paths on an object by reflection, then download them or check them
 * through GaiaHandler.
 */
using Game.Components;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Game.SocialEvents
{
    public static class HasIrisAsset
    {
        public static Task Download(this IHasIrisAsset irisAsset, bool forceDownload = false)
        {
            // Starts every GetAndSaveAsset call at once; the returned task finishes when all of
            // them have.
            return Task.WhenAll(irisAsset.IrisAssets().Select(assetName => GaiaHandler.GetAndSaveAsset(assetName, forceDownload)));
        }

        public static bool HasAllAsset(this IHasIrisAsset irisAsset)
        {
            return irisAsset.IrisAssets().All(assetName => GaiaHandler.IsIrisAssetExists(assetName, false));
        }

        public static IEnumerable<string> IrisAssets(this IHasIrisAsset irisAsset)
        {
            // Reads each public IrisAssetPath property, skipping null values and empty paths; the
            // query is lazy, so reflection reruns on each enumeration.
            IEnumerable<string> assets = irisAsset.GetType().GetProperties().Where(pi => pi.PropertyType == typeof(IrisAssetPath))
                .Select(pi => (pi.GetValue(irisAsset) as IrisAssetPath)?.AssetPath)
                .Where(assetName => !string.IsNullOrEmpty(assetName));
            return assets;
        }
    }
}
