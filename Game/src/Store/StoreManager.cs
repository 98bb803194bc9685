/*
 * Global component that turns offline store data into StoreItem objects keyed by item name.
 * OnStart subscribes to the CaptainPlanet system's offline-store-loaded event and OnStop removes
 * the handler. Each time that event fires, the promo data and the whole dictionary are replaced.
 * Until the first load, or for an unknown id, lookups return one shared dummy item.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;

namespace Game.Store
{
    [Component("StoreManager", true)]
    public class StoreManager : Component
    {
        private Dictionary<string, StoreItem> store = null;
        /// <summary>
        /// Built from null, so it reports IsValid false, Id "__DUMMY__" and a price of currency
        /// Invalid, amount 999999; the null path never reads this manager, so building it during
        /// field setup works.
        /// </summary>
        private readonly StoreItem dummyStoreItem = new StoreItem(null);
        public OfflinePromoData offlinePromoData { get; private set; } = null;

        public bool IsLoaded => store != null;

        public override void OnStart()
        {
            GameApplication.Instance.GetSystem<CaptainPlanet>().OnOfflineStoreLoaded += StoreManager_OnOfflineStoreLoaded;
        }

        public override void OnStop()
        {
            GameApplication.Instance.GetSystem<CaptainPlanet>().OnOfflineStoreLoaded -= StoreManager_OnOfflineStoreLoaded;
        }

        public StoreItem GetStoreItem(string shopId)
        {
            if (store != null && store.TryGetValue(shopId, out StoreItem result))
            {
                return result;
            }

            return dummyStoreItem;
        }

        private void StoreManager_OnOfflineStoreLoaded(OfflineStoreData storeData)
        {
            // Must be set before the items are built, because each StoreItem constructor reads
            // this promo end time to decide whether its old price takes over.
            offlinePromoData = storeData.PromoData;
            store = new Dictionary<string, StoreItem>();
            foreach (OfflineStoreItem item in storeData.Items)
            {
                // Dictionary.Add throws on a duplicate item name.
                store.Add(item.Name, new StoreItem(item));
            }
        }
    }
}
