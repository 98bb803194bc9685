using System.Collections.Generic;
using System.Linq;
using Game.DataTables;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
    /// <summary>
    /// Adds a Tag to any given game object.
    /// </summary>
    [ComponentAttribute("Scripts/Tag")]
    public class Tag : Component
    {
        /// <summary>
        /// Tag the GameObject as Untagged.
        /// </summary>
        public const string Untagged = "Untagged";

        /// <summary>
        /// All the tags we have.
        /// </summary>
        Dictionary<string, string> Tags
        {
            // Builds a fresh copy of the item table's sorted tags on every read; it serves as the
            // choice source named in the TagName attribute.
            get => World.GetGlobalComponent<ItemDataTable>().SortedTagsDict.ToDictionary(tag => tag.Key, tag => tag.Value);
        }
        
        /// <summary>
        /// The tag we will add to the game object.
        /// </summary>
        [Choice("Tags")]
        public string TagName { get; set; } = Untagged;
    }
}
