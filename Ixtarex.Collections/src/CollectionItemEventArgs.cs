using System;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents the event arguments passed to handlers to events that are
    /// raised by <see cref="ObservableCollection{T}"/>, <see cref="ObservableList{T}"/>
    /// and <see cref="ObservableIndexedList{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CollectionItemEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item">The item that was added or removed.</param>
        public CollectionItemEventArgs(T item)
        {
            // Item can only be set here, so every handler of one raise sees the same item.
            Item = item;
        }

        /// <summary>
        /// The item that was added or removed.
        /// </summary>
        public T Item { get; private set; }
    }
}
