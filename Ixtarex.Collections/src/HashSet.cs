using System.Collections.Generic;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents an observable <see cref="System.Collections.Generic.HashSet{T}"/>.
    /// Raises events whenever items are added or removed.
    /// </summary>
    /// <remarks>
    /// Care should be taken since results of calls to Clear, UnionWith,
    /// SymmetricExceptWith, IntersectWith, and ExceptWith are invalid operations
    /// since they do not raise the proper events.
    /// </remarks>
    /// <typeparam name="T">The type of the items in the set.</typeparam>
    public class HashSet<T> : System.Collections.Generic.HashSet<T>, ISet
    {
        /// <summary>
        /// Creates an instance of the <see cref="HashSet{T}"/> class.
        /// </summary>
        public HashSet() { }

        /// <summary>
        /// Creates an instance of the <see cref="HashSet{T}"/> class.
        /// </summary>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> to use for comparing items.</param>
        public HashSet(IEqualityComparer<T> comparer) : base(comparer) { }

        /// <summary>
        /// Creates an instance of the <see cref="HashSet{T}"/> class.
        /// </summary>
        /// <param name="collection">The collection to initialize this set with.</param>
        public HashSet(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Creates an instance of the <see cref="HashSet{T}"/> class.
        /// </summary>
        /// <param name="collection">The collection to initialize this set with.</param>
        /// <param name="comparer">The <see cref="IEqualityComparer{T}"/> to use for comparing items.</param>
        public HashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) : base(collection, comparer) { }

        #region ISet Members

        /// <summary>
        /// Removes an item from the set.
        /// </summary>
        /// <param name="item">The item to remove from the set.</param>
        /// <returns>If the item was removed.</returns>
        public bool RemoveItem(object item)
        {
            // The object parameter is cast to T. Another type throws InvalidCastException, and
            // null throws when T is a value type. Returns false if the item was absent.
            return base.Remove((T)item);
        }

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        /// <param name="item">The item to add to the set.</param>
        /// <returns>If the item was added.</returns>
        public bool AddItem(object item)
        {
            // Same cast rule as RemoveItem. Returns false without changing the set when the item
            // is already present.
            return base.Add((T)item);
        }

        #endregion
    }
}
