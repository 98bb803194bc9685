/*
 * Caches the tag of each template by creating a throwaway instance once, reading the tag from its
 * Tile or else its JokerTile, and destroying the instance.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    [FastImpl]
    internal class TileTagCache : Component
    {
        private Dictionary<string, string> tagCache = new Dictionary<string, string>();

        public string GetTag(string templateName)
        {
            tagCache.TryGetValue(templateName, out var value);
            // A template with neither component is cached as an empty string, which is non-null,
            // so it is not instantiated again.
            if (value == null)
            {
                var gameObject = World.CreateObjectFromFile(templateName);
                tagCache[templateName] = gameObject.GetComponent<Tile>()?.Tag ??
                                         gameObject.GetComponent<JokerTile>()?.Tag ??
                                         "";
                gameObject.Destroy();
                return tagCache[templateName];
            }

            return value;
        }
    }
}
