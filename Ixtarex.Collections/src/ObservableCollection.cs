namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents an observable collection.
    /// The collection raises the <see cref="OnItemAdded"/> or <see cref="OnItemRemoved"/>
    /// events whenever an item is added to or removed from the collection.
    /// One or the other (or none) can be overriden.
    /// </summary>
    /// <typeparam name="T">The type of items that the collection contains.</typeparam>
    public class ObservableCollection<T>
    {
        /// <summary>
        /// An observer to be observing this collection.
        /// </summary>
        private ICollectionObserver<T> observer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObservableCollection()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="observer">Observer that should receive notification of collection events.</param>
        public ObservableCollection(ICollectionObserver<T> observer)
        {
            // The observer is fixed at construction and may be null, so every hook checks for it.
            this.observer = observer;
        }

        /// <summary>
        /// Method invoked after an item is added to the collection.
        /// </summary>
        /// <param name="item">The item that was added to the collection.</param>
        /// <param name="index">The index that the item was added at.</param>
        protected virtual void OnItemAdded(T item, int index)
        {
            if (observer != null)
            {
                // The collection passes itself as sender. Subclass overrides call these hooks
                // first, so the observer hears of a change before the subclass's own events.
                observer.OnItemAdded(this, item, index);
            }
        }

        /// <summary>
        /// Method invoked after an item is removed from the collection.
        /// </summary>
        /// <param name="item">The item that was removed from the collection.</param>
        /// <param name="index">The index that the item was removed from.</param>
        protected virtual void OnItemRemoved(T item, int index)
        {
            if (observer != null)
            {
                observer.OnItemRemoved(this, item, index);
            }
        }

        /// <summary>
        /// Method invoked before an item is added to the collection.
        /// </summary>
        /// <param name="item">The item to be added to the collection.</param>
        /// <param name="index">The index that the item will be added at.</param>
        protected virtual void OnBeforeItemAdded(T item, int index)
        {
            if (observer != null)
            {
                // The before hooks run ahead of the change, with the index the item will take.
                observer.OnBeforeItemAdded(this, item, index);
            }
        }

        /// <summary>
        /// Method invoked before an item is removed from the collection.
        /// </summary>
        /// <param name="item">The item to be removed from the collection.</param>
        /// <param name="index">The index that the item will be removed from.</param>
        protected virtual void OnBeforeItemRemoved(T item, int index)
        {
            if (observer != null)
            {
                // The index given is the item's position before it is removed.
                observer.OnBeforeItemRemoved(this, item, index);
            }
        }
    }
}
