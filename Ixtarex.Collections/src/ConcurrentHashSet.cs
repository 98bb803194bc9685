using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    /// <summary>
    /// A thread safe collection that simulates a HashSet.
    /// </summary>
    /// <typeparam name="T">Type of the collection item.</typeparam>
    public class ConcurrentHashSet<T> : IEnumerable<T>
    {
        /// <summary>
        /// Collection that is the underlying data structure.
        /// </summary>
        private ConcurrentDictionary<T, bool> dictionary;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConcurrentHashSet()
        {
            // Only the keys form the set; the stored bool values are never read.
            dictionary = new ConcurrentDictionary<T, bool>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConcurrentHashSet(IEnumerable<T> range)
        {
            // The dictionary constructor throws ArgumentException on a duplicate key, so repeated
            // items in the range are collapsed first. A null range throws as well.
            dictionary = new ConcurrentDictionary<T, bool>(range.Distinct().Select(r => new KeyValuePair<T, bool>(r, true)));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="comparer">The IEqualityComparer object used to compare items in the HashSet.</param>
        public ConcurrentHashSet(IEqualityComparer<T> comparer)
        {
            dictionary = new ConcurrentDictionary<T, bool>(comparer);
        }

        /// <summary>
        /// Determines weather the collection contain a certain item.
        /// </summary>
        /// <param name="item">The item that should be checked.</param>
        /// <returns>An indication whether the item existed in the collection.</returns>
        public bool Contains(T item)
        {
            // Dictionary keys cannot be null, so a null item throws ArgumentNullException here and
            // in the other members.
            return dictionary.ContainsKey(item);
        }

        /// <summary>
        /// Attempts to add an item to the collection. 
        /// </summary>
        /// <param name="item">The item that should be added.</param>
        /// <returns>An indication whether the item was added to the collection and
        /// the item wasn't already there</returns>
        public bool TryAdd(T item)
        {
            // Atomic against concurrent callers: when two threads add the same item, exactly one
            // gets true, and an existing entry is never overwritten.
            return dictionary.TryAdd(item, true);
        }

        /// <summary>
        /// Attempts to remove an item from the collection.
        /// </summary>
        /// <param name="item">The item that should be removed.</param>
        /// <returns>An indication whether the item was removed.</returns>
        public bool TryRemove(T item)
        {
            return dictionary.TryRemove(item, out bool ignored);
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count { get =>  dictionary.Count; }

        /// <summary>
        /// Clears all items from the collection.
        /// </summary>
        public void Clear()
        {
            dictionary.Clear();
        }

        /// <summary>
        /// Gets the enumerator for the collection.
        /// </summary>
        /// <returns>And enumerator that enumerates the items in the collection.</returns>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Keys returns a snapshot copy, so enumeration does not throw on concurrent changes
            // but does not show them either. Each call allocates the copy.
            return dictionary.Keys.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator for the collection.
        /// </summary>
        /// <returns>And enumerator that enumerates the items in the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return dictionary.Keys.GetEnumerator();
        }
    }
}
