/*
 * Debug commands that switch the campaign map to the next, the previous or a chosen location. The
 * active Map is found lazily and cached. A lookup that finds nothing is discarded so the next
 * command searches again, and a found Map is kept until the next scene load, when ClearCache
 * resets it.
 */
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Diagnostics;
using Ixtarex.Util;
using System.Collections.Generic;
using System.Linq;
using CampaignDataTable = Game.DataTables.CampaignDataTable;

namespace Game.Components.CampaignMap
{
    public static class MapCheats
    {
        /// <summary>
        /// Rebuilt from the campaign data table on every read and keyed by location Id; a duplicate
        /// Id makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, object> Locations
        {
            get
            {
                return FindCampaignDataTable()
                    .Locations
                    .ToDictionary(location => location.Id, location => (object) location);
            }
        }

        [DebugAttribute("Map")]
        public static void SwitchToNextLocation()
        {
            DoWithCachedMap(map => map.SwitchToNextLocation());
        }

        [DebugAttribute("Map")]
        public static void SwitchToPreviousLocation()
        {
            DoWithCachedMap(map => map.SwitchToPreviousLocation());
        }

        [DebugAttribute("Map")]
        public static void SwitchToLocation([DebugMethodParamAttribute("Locations")] CampaignDataTable.LocationData location)
        {
            DoWithCachedMap(map => map.SwitchToLocation(location, false).FireAndForgetTask());
        }

        private static void DoWithCachedMap(System.Action<Map> action)
        {
            if (map == null)
            {
                return;
            }

            // True only when this read is the one that creates the value. That is the only time
            // ClearCache is subscribed, so each cached map is cleared by one scene load.
            var wasCached = !map.IsValueCreated;

            // Reading Value runs FindMap, which returns null when no Map component is active.
            if (map.Value != null)
            {
                action(map.Value);
            }
            else
            {
                // A Lazy keeps its result even when that result is null, so it is replaced here to
                // let the next command search again.
                map = new System.Lazy<Map>(FindMap);
                return;
            }

            if (wasCached)
            {
                GameApplication.Instance.World.LoadingScene += ClearCache;
            }
        }

        private static void ClearCache(object sender, World.LoadingEventArgs args)
        {
            // Unsubscribes itself, so the handler runs once for each cached map.
            GameApplication.Instance.World.LoadingScene -= ClearCache;
            map = new System.Lazy<Map>(FindMap);
        }

        private static CampaignDataTable FindCampaignDataTable()
        {
            return GameApplication.Instance.World.GetGlobalComponent<CampaignDataTable>();
        }

        private static Map FindMap()
        {
            // FirstOrDefault returns null if no Map component is active.
            return GameApplication
                .Instance
                .World
                .EnumerateActiveComponents<Map>()
                .FirstOrDefault();
        }

        private static System.Lazy<Map> map = new System.Lazy<Map>(FindMap);
    }
}
