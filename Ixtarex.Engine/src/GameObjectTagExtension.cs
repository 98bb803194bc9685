/*
 * Walks a GameObject tree depth-first, each parent before its children, and yields the objects
 * whose effective tag state is on. A node carrying the tag component sets that state to the
 * opposite of its Ignore flag, and a node without one inherits its parent's state, so a tag covers
 * a whole subtree until a descendant overrides it. Editor-only objects are pruned together with
 * all their descendants, and so are disabled ones in every variant except the one named
 * WithoutEnableCheck.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    public static class GameObjectTagExtension
    {
        public static IEnumerable<GameObject> EnumerateTaggedGameObjects<T>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent
        {
            if (gameObject.Enabled && gameObject.EditorOnly == false)
            {
                // defaultTagged carries the parent's state down; a call that leaves it false
                // yields nothing above the first tagging component.
                var tagged = defaultTagged;
                var component = gameObject.GetComponent<T>();
                if (component != null)
                    tagged = component.Ignore == false;
                if (tagged) yield return gameObject;
                foreach (var item in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjects<T>(tagged)))
                    yield return item;
            }
        }

        /// <summary>
        /// Same walk, except that disabled objects and their children are still visited.
        /// </summary>
        public static IEnumerable<GameObject> EnumerateTaggedGameObjectsWithoutEnableCheck<T>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent
        {
            if (gameObject.EditorOnly == false)
            {
                var tagged = defaultTagged;
                var component = gameObject.GetComponent<T>();
                if (component != null)
                    tagged = component.Ignore == false;
                if (tagged) yield return gameObject;
                foreach (var item in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjectsWithoutEnableCheck<T>(tagged)))
                    yield return item;
            }
        }

        public static IEnumerable<GameObject> EnumerateTaggedGameObjects<T, U>(this GameObject gameObject, bool defaultTagged = false) where T : TagComponent where U : TagComponent
        {
            if (gameObject.Enabled && gameObject.EditorOnly == false)
            {
                var tagged = defaultTagged;
                var component1 = gameObject.GetComponent<T>();
                var component2 = gameObject.GetComponent<U>();
                // When either component exists, a missing one falls back to the inherited state: a
                // child of a tagged parent that has only T, with T.Ignore set, still comes out
                // tagged, because the absent U contributes the inherited true.
                if (component1 != null || component2 != null)
                    tagged = (component1 != null ? component1.Ignore == false : defaultTagged) || (component2 != null ? component2.Ignore == false : defaultTagged);
                if (tagged) yield return gameObject;
                foreach (var item in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjects<T, U>(tagged)))
                    yield return item;
            }
        }

        /// <summary>
        /// Instead of a flag, passes down the nearest non-ignored T found on this object or an
        /// ancestor, so each yielded object comes paired with the component that tagged it.
        /// </summary>
        public static IEnumerable<(GameObject, T)> EnumerateTaggedGameObjectsWithContext<T>(this GameObject gameObject, T context = null) where T : TagComponent
        {
            if (gameObject.Enabled && gameObject.EditorOnly == false)
            {
                var component = gameObject.GetComponent<T>();
                if (component != null)
                    context = component.Ignore == false ? component : null;
                if (context != null)
                    yield return (gameObject, context);
                foreach (var item in gameObject.Children.SelectMany(g => g.EnumerateTaggedGameObjectsWithContext(context)))
                    yield return item;
            }
        }

        public static IEnumerable<(C, T)> EnumerateTaggedComponentsWithContext<C, T>(this GameObject gameObject) where C : class where T : TagComponent
        {
            // Yields one pair for every C component on every tagged object; a tagged object with
            // no C contributes nothing.
            return EnumerateTaggedGameObjectsWithContext<T>(gameObject).SelectMany(x => x.Item1.GetComponents<C>().Select(t => (t, x.Item2)));
        }
    }
}
