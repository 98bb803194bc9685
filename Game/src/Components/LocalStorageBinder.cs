/*
 * Loads and stores a value of type K in local storage under T's type name, converting it through a
 * Json.NET JObject. Each call opens its own accessor inside a using block.
 */
namespace Game.Components
{
    using Game.Utils;
    using Newtonsoft.Json.Linq;

    public class LocalStorageBinder<T, K>
    {
        public K GetCache()
        {
            using (LocalStorageAccessor<JObject> cache = new LocalStorageAccessor<JObject>(typeof(T).Name))
            {
                return cache.Value.ToObject<K>();
            }
        }

        public void SaveCache(K item)
        {
            using (LocalStorageAccessor<JObject> cache = new LocalStorageAccessor<JObject>(typeof(T).Name))
            {
                cache.Value = JObject.FromObject(item);
            }
        }
    }
}
