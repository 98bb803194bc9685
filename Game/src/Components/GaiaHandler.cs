/*
 * Downloads and saves remote assets by name through GaiaAsync, keeping one shared task per asset
 * name so that concurrent or repeated callers await the same request. A failed response drops the
 * cached task so a later call retries. When this call started a new download, it raises the
 * asset-downloaded event. It also checks whether an asset's file exists on disk.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using static Ixtarex.CaptainPlanet.GaiaAsync;

namespace Game.Components
{
    public static class GaiaHandler
    {
        public static async Task<bool> GetAndSaveAsset(string assetName, bool forceUpdate = false)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                return false;
            }

            // Set only inside a factory, so it becomes true only when this call started a
            // download, not when it reused an existing task.
            var invokeEvent = false;

            GaiaRequest result;
            if (forceUpdate)
            {
                // With forceUpdate, a new download replaces any cached task, finished or not.
                result = await IrisRequests.AddOrUpdate(assetName, asset =>
                {
                    invokeEvent = true;
                    return GaiaAsync.GetAndSaveAsset(asset);
                }, (key, oldValue) => 
                {
                    invokeEvent = true;
                    return GaiaAsync.GetAndSaveAsset(key);
                });
            }
            else
            {
                // Without it, an existing task is returned as is, so an asset already fetched is
                // not downloaded again.
                result = await IrisRequests.GetOrAdd(assetName, asset =>
                {
                    invokeEvent = true;
                    return GaiaAsync.GetAndSaveAsset(asset);
                });
            }

            if (result.ResponseCode != 0)
            {
                // A non-zero response code removes the failed task; otherwise every later call
                // would get the same failure back.
                IrisRequests.TryRemove(assetName, out _);
                return false;
            }

            if (invokeEvent)
            {
                GameApplication.Instance.World
                    .GetGlobalComponent<Scripts.Events.EventManager>()
                    .OnIrisAssetDownloaded?.Invoke(assetName);
            }

            return true;
        }

        public static bool IsIrisAssetExists(string assetName, bool archivedContent = false)
        {
            var path = GetIrisAssetsPath(assetName, archivedContent);

            // Clears the cached existence result first, so a file saved since the last check is
            // seen.
            GlfStream.InvalidateExistsCache(path);

            return GlfStream.Exists(path);
        }

        private static ConcurrentDictionary<string, Task<GaiaRequest>> IrisRequests = new ConcurrentDictionary<string, Task<GaiaRequest>>();
    }
}
