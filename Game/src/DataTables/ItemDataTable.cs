/*
 * Loads the item template table and the simplified-mesh table from the database whenever the
 * component refreshes, and exposes each as a read-only dictionary keyed by string. Each refresh
 * also rebuilds Tags from the item keys. TagsDict and SortedTagsDict build new tag-to-itself maps
 * from Tags. GetFileName and ResolveToItemData look items up by key, so they depend on a refresh
 * having filled Items first.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using Game.Rewards;

namespace Game.DataTables
{
    [Component("DataTables/ItemDataTable", true)]
    public class ItemDataTable : CrmTableComponent
    {
        public IReadOnlyDictionary<string, ItemData> Items { get; private set; }
        public IReadOnlyDictionary<string, ItemSimplifiedMeshData> ItemSimplifiedMeshes { get; private set; }
        public List<string> Tags { get; } = new List<string>();
        public Dictionary<string, string> TagsDict
        {
            get
            {
                // A new dictionary is built on every read, seeded with "Untagged". Add throws if
                // an item key is itself "Untagged".
                Dictionary<string, string> dict = new Dictionary<string, string>{["Untagged"] = "Untagged"};
                foreach (string tag in Tags)
                    dict.Add(tag, tag);
                return dict;
            }
        }

        public SortedDictionary<string, string> SortedTagsDict
        {
            get
            {
                // Holds the same entries as TagsDict, ordered by key. "Untagged" therefore sorts
                // among the tags instead of coming first.
                SortedDictionary<string, string> dict = new SortedDictionary<string, string>{["Untagged"] = "Untagged"};
                foreach (string tag in Tags)
                    dict.Add(tag, tag);
                return dict;
            }
        }

        protected override void OnTableRefreshed()
        {
            // Without a database, Items and ItemSimplifiedMeshes keep their previous values, which
            // are null before the first load.
            if (Database == null)
                return;
            Items = GetTable<GenericTable<string, ItemData>>("ItemTemplates").Table;

            ItemSimplifiedMeshes = GetTable<GenericTable<string, ItemSimplifiedMeshData>>("ItemSimplifiedMeshes").Table;
            
            // Clearing first makes Tags mirror the current item keys instead of accumulating them
            // across refreshes.
            Tags.Clear();
            Tags.AddRange(Items.Keys);
            Validate();
        }

        private void Validate()
        {
            if (Log != null)
            {
                var duplicateKeys = Tags.GroupBy(tag => tag)
                    .Where(group => group.Count() > 1)
                    .Select(group => group.Key).ToList();
            }
        }

        /// <summary>
        /// Falls back to the id itself for unknown items, so an unknown "sword" returns "sword". It
        /// reads Items directly, so it throws if no refresh has filled Items yet.
        /// </summary>
        public string GetFileName(string itemId)
        {
            if (Items.TryGetValue(itemId, out ItemData itemData))
                return itemData.TemplateFilename;

            return itemId;
        }

        /// <summary>
        /// Returns null both for unknown types and for known entries whose TemplateFilename is null
        /// or empty.
        /// </summary>
        public ItemData ResolveToItemData(string itemType)
        {
            if (Items.TryGetValue(itemType, out ItemData itemData))
                if (!string.IsNullOrEmpty(itemData.TemplateFilename))
                    return itemData;

            return null;
        }

    }
}
