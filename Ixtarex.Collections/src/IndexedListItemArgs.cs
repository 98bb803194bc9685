namespace Ixtarex.Collections
{
    /// <summary>
    /// Structure representing the arguments passed to event handlers who listen on 
    /// item added/removed events on <see cref="ObservableIndexedList{T}"/>.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct IndexedListItemArgs<T>
    {
        /// <summary>
        /// The item that was added or removed from the collection.
        /// </summary>
        public T Item;

        /// <summary>
        /// The index at which the item was added or removed from the collection.
        /// </summary>
        public int Index;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="index"></param>
        public IndexedListItemArgs(T item, int index)
        {
            // A struct, so each handler gets its own copy; changing Item or Index in one handler
            // does not reach the next.
            Item = item;
            Index = index;
        }
    }
}
