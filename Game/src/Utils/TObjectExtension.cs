/*
 * Walks a slash-separated path down a template tree. Each segment is matched against child names
 * through TName.ChildName, and the first match wins. It returns the node reached, or null as soon
 * as a segment has no match.
 */
using System.Linq;
using Ixtarex.Templates;

namespace Game.Utils
{
    public static class TObjectExtension
    {
        public static TNode FindChild(this TObject tObject, string path)
        {
            var idx = 0;
            var pathSegments = path.Split('/');
            var found = tObject.FirstOrDefault(n => n.Name == TName.ChildName(pathSegments[idx]));
            while (found != null && ++idx < pathSegments.Length)
            {
                found = found.FirstOrDefault(n => n.Name == TName.ChildName(pathSegments[idx]));
            }

            return found;
        }
    }
}
