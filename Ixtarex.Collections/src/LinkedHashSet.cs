using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents a hash set that maintains the insertion order on the items.
    /// </summary>
    /// <typeparam name="T">The type of the items in the collection.</typeparam>
    public class LinkedHashSet<T> : ICollection<T>
    {
        /// <summary>
        /// Dictionary containing all the nodes indexed by value.
        /// </summary>
        private readonly Dictionary<T, LinkedListNode<T>> dictionary;

        /// <summary>
        /// The linked list that preserves the insertion order.
        /// </summary>
        private readonly LinkedList<T> list;

        /// <summary>
        /// Creates an instance of the <see cref="LinkedHashSet{T}"/> collection.
        /// </summary>
        public LinkedHashSet() : this(EqualityComparer<T>.Default) { }

        /// <summary>
        /// Creates an instance of the <see cref="LinkedHashSet{T}"/> collection.
        /// </summary>
        /// <param name="comparer">The equality comparer.</param>
        public LinkedHashSet(IEqualityComparer<T> comparer)
        {
            // The dictionary gives lookup and points at each item's node, and the list keeps
            // insertion order. Every member keeps both holding the same items. The comparer
            // applies to the dictionary only.
            dictionary = new Dictionary<T, LinkedListNode<T>>(comparer);
            list = new LinkedList<T>();
        }

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        /// <param name="item">The item to add.</param>
        void ICollection<T>.Add(T item)
        {
            // The bool result is dropped, so a duplicate add through ICollection is ignored
            // silently.
            Add(item);
        }


        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            // Both stores are cleared together so they stay in step.
            list.Clear();
            dictionary.Clear();
        }

        /// <summary>
        /// Removes an item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>An indication whether the item was removed.</returns>
        /// <remarks>If the item doesn't exit in the collection returns false.</remarks>
        public bool Remove(T item)
        {
            // The stored node lets the list unlink it without a scan, so removal is constant time.
            if (dictionary.TryGetValue(item, out LinkedListNode<T> node))
            {
                dictionary.Remove(item);
                list.Remove(node);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets an enumerator to enumerate the items in the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates in insertion order. Changing the set during enumeration makes the
            // LinkedList enumerator throw InvalidOperationException.
            return list.GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator to enumerate the items in the collection.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Determines whether an item is contained by the collection.
        /// </summary>
        /// <param name="item">The item to evaluate.</param>
        /// <returns>An indication whether the item was contained by the collection.</returns>
        public bool Contains(T item)
        {
            return dictionary.ContainsKey(item);
        }

        /// <summary>
        /// Copies the collection into an array.
        /// </summary>
        /// <param name="array">The array to copy the collection to.</param>
        /// <param name="arrayIndex">The index to start copying to.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies in insertion order. The target needs room for Count items from arrayIndex.
            list.CopyTo(array, arrayIndex);
        }


        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <remarks>If the item is already there returns false.</remarks>
        public bool Add(T item)
        {
            // Checked first so a repeated add keeps the item's original position: adding a, b, a
            // keeps the order a, b. A null item throws here, before anything changes.
            if (dictionary.ContainsKey(item))
            {
                return false;
            }

            // The node is appended first because its handle is what the dictionary stores.
            LinkedListNode<T> node = list.AddLast(item);
            dictionary.Add(item, node);
            return true;
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count => dictionary.Count;

        /// <summary>
        /// Always false.
        /// </summary>
        public virtual bool IsReadOnly => false;
    }
}
