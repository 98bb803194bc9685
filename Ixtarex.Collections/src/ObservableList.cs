using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents a <see cref="IList{T}"/> that also implements 
    /// <see cref="ObservableCollection{T}"/>. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableList<T> : ObservableCollection<T>, IList<T>, IList
    {
        /// <summary>
        /// Whether to raise change events.
        /// </summary>
        private bool raiseChange;

        /// <summary>
        /// Action called when a change is about to occur.
        /// </summary>
        private Action changingEvent;

        /// <summary>
        /// Action called when a change has occurred.
        /// </summary>
        private Action changedEvent;

        /// <summary>
        /// Backing list for our observable list.
        /// </summary>
        private List<T> list;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObservableList()
        {
            // The list stays null until the first write. Every reader treats null as empty,
            // returning -1, 0 or false.
            raiseChange = false;
            list = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="observer">Observer that should listen for collection events.</param>
        public ObservableList(ICollectionObserver<T> observer) : base(observer)
        {
            // Same lazy start as the default constructor. The observer hears item events through
            // the base hooks.
            raiseChange = false;
            list = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="capacity">Initial capacity of the list.</param>
        public ObservableList(int capacity)
        {
            raiseChange = false;
            // A capacity creates the list at once.
            list = new List<T>(capacity);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="collection">Items that should be added to the list.</param>
        public ObservableList(IEnumerable<T> collection)
        {
            raiseChange = false;
            // Initial items are copied without raising any item or change events.
            list = new List<T>(collection);
        }

        /// <summary>
        /// Determines the index of an item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int IndexOf(T item)
        {
            // A null list gives -1, the same answer as an absent item.
            return list?.IndexOf(item) ?? -1;
        }

        /// <summary>
        /// Determines the index of an item using a starting point.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int IndexOf(T item, int startIndex)
        {
            // While the list is null no range check runs, so any startIndex yields -1 instead of
            // an exception.
            return list?.IndexOf(item, startIndex) ?? -1;
        }

        /// <summary>
        /// Determines the index of an item using a range.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="count">The number of elements to test.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int IndexOf(T item, int startIndex, int count)
        {
            return list?.IndexOf(item, startIndex, count) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int LastIndexOf(T item)
        {
            return list?.LastIndexOf(item) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item using a starting point.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int LastIndexOf(T item, int startIndex)
        {
            return list?.LastIndexOf(item, startIndex) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item using a range.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="count">The number of elements to test.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int LastIndexOf(T item, int startIndex, int count)
        {
            return list?.LastIndexOf(item, startIndex, count) ?? -1;
        }

        /// <summary>
        /// Determines the index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindIndex(Predicate<T> predicate)
        {
            // While the list is null the predicate is never called.
            return list?.FindIndex(predicate) ?? -1;
        }

        /// <summary>
        /// Determines the index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindIndex(int startIndex, Predicate<T> predicate)
        {
            return list?.FindIndex(startIndex, predicate) ?? -1;
        }

        /// <summary>
        /// Determines the index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="count">The number of items to test.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindIndex(int startIndex, int count, Predicate<T> predicate)
        {
            return list?.FindIndex(startIndex, count, predicate) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindLastIndex(Predicate<T> predicate)
        {
            return list?.FindLastIndex(predicate) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindLastIndex(int startIndex, Predicate<T> predicate)
        {
            return list?.FindLastIndex(startIndex, predicate) ?? -1;
        }

        /// <summary>
        /// Determines the last index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="startIndex">The index to start searching from.</param>
        /// <param name="count">The number of items to test.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindLastIndex(int startIndex, int count, Predicate<T> predicate)
        {
            return list?.FindLastIndex(startIndex, count, predicate) ?? -1;
        }

        /// <summary>
        /// Inserts an item at a given index in the list.
        /// </summary>
        /// <param name="index">The index to insert the item at.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, T item)
        {
            // Insert is a write, so it allocates the lazy list.
            if (list == null)
            {
                list = new List<T>();
            }
            OnChanging();
            // Before-handlers get the target index and see the list still unchanged. After the
            // insert, ItemAdded gets the same index.
            OnBeforeItemAdded(item, index);
            list.Insert(index, item);
            OnItemAdded(item, index);
            OnChanged();
        }

        /// <summary>
        /// Removes an item from the list at a particular index.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            // With no list there is nothing to remove, so the call returns without events or a
            // range check.
            if (list == null)
            {
                return;
            }
            // Reading the item first makes a bad index throw before any event is raised.
            var item = list[index];
            OnChanging();
            OnBeforeItemRemoved(item, index);
            // ItemRemoved reports the index the item had before removal.
            list.RemoveAt(index);
            OnItemRemoved(item, index);
            OnChanged();
        }

        /// <summary>
        /// Gets or sets the item at a given index.
        /// </summary>
        /// <param name="index">The zero-based index of the item.</param>
        /// <returns>The item at the given index.</returns>
        public T this[int index]
        {
            get => list[index];
            set
            {
                // The setter allocates the lazy list, though an empty list still rejects every
                // index.
                if (list == null)
                {
                    list = new List<T>();
                }
                // Replacing an item raises no item or change events, so the observer and
                // SafeEnumerator instances do not see it.
                list[index] = value;
            }
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // Changing precedes AddItem, which allocates the lazy list if needed.
            OnChanging();
            AddItem(item);
            OnChanged();
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            // An empty or unallocated list raises nothing.
            if (list != null && list.Any())
            {
                OnChanging();
                // Iterates a snapshot, since each removal changes the list. Removal runs front to
                // back, so every ItemRemoved reports index 0: clearing [a, b, c] reports a, b and
                // c each at 0.
                foreach (var item in list.ToArray())
                {
                    RemoveItem(item);
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Gets whether the list contains a particular item.
        /// </summary>
        /// <param name="item">The item to be checked.</param>
        /// <returns>True if the item is already in the list.</returns>
        public bool Contains(T item)
        {
            return list != null && list.Contains(item);
        }

        /// <summary>
        /// Copies the items in the list to an array starting at a given index.
        /// </summary>
        /// <param name="array">The array to copy the items to.</param>
        /// <param name="arrayIndex">The index to start copying to.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            list?.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        public int Count => list?.Count ?? 0;

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>If the item was removed.</returns>
        /// <remarks>If the item does not exist in the list returns false.</remarks>
        public bool Remove(T item)
        {
            if (raiseChange && (list == null || !list.Contains(item)))
            {
                return false;
            }
            OnChanging();
            bool removed = RemoveItem(item);
            OnChanged();
            return removed;
        }

        /// <summary>
        /// Gets an enumerator for enumerating items in the list with values.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return list?.GetEnumerator() ?? Enumerable.Empty<T>().GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerator for enumerating items in the list.
        /// </summary>
        /// <returns>An enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return list?.GetEnumerator() ?? Enumerable.Empty<T>().GetEnumerator();
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>If the item was removed.</returns>
        /// <remarks>If the item does not exist in the list returns false.</remarks>
        private bool RemoveItem(T item)
        {
            // Only the first occurrence is removed. An absent item or an unallocated list returns
            // false and raises nothing.
            int index = list?.IndexOf(item) ?? -1;
            if (index != -1)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Index of the item in the list.</returns>
        private int AddItem(T item)
        {
            if (list == null)
            {
                list = new List<T>();
            }
            // The new item's index is the current Count. With 3 items it goes to 3, which both
            // events and the return value report.
            OnBeforeItemAdded(item, list.Count);
            list.Add(item);
            OnItemAdded(item, list.Count - 1);
            return list.Count - 1;
        }

        #region ObservableCollection<T> Members

        /// <summary>
        /// Whenever an item is added raises the <see cref="ItemAdded"/> event. 
        /// </summary>
        /// <param name="item">The item that was added to the list.</param>
        /// <param name="index">The index at which the item was added.</param>
        protected override void OnItemAdded(T item, int index)
        {
            // The base call notifies the observer before ItemAdded handlers run. SafeEnumerator
            // instances are among those handlers.
            base.OnItemAdded(item, index);
            ItemAdded?.Invoke(new IndexedListItemArgs<T>(item, index));
        }

        /// <summary>
        /// Whenever an item was removed raises the <see cref="ItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that was removed from the list.</param>
        /// <param name="index">The index at which the item was removed.</param>
        protected override void OnItemRemoved(T item, int index)
        {
            // Same order for removal: observer first, then ItemRemoved handlers.
            base.OnItemRemoved(item, index);
            ItemRemoved?.Invoke(new IndexedListItemArgs<T>(item, index));
        }

        /// <summary>
        /// Whenever an item is about to be added raises the <see cref="BeforeItemAdded"/>
        /// event.
        /// </summary>
        /// <param name="item">The item to be added to the list.</param>
        /// <param name="index">The index at which the item will be added.</param>
        protected override void OnBeforeItemAdded(T item, int index)
        {
            base.OnBeforeItemAdded(item, index);
            BeforeItemAdded?.Invoke(new IndexedListItemArgs<T>(item, index));
        }

        /// <summary>
        /// Whenever an item is about to be removed raises the 
        /// <see cref="BeforeItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that to removed from the list.</param>
        /// <param name="index">The index at which the item will be removed.</param>
        protected override void OnBeforeItemRemoved(T item, int index)
        {
            base.OnBeforeItemRemoved(item, index);
            BeforeItemRemoved?.Invoke(new IndexedListItemArgs<T>(item, index));
        }

        /// <summary>
        /// Raises the <see cref="Changing"/> event if change events are enabled.
        /// </summary>
        protected virtual void OnChanging()
        {
            // raiseChange is false while neither Changing nor Changed has a handler.
            if (raiseChange)
            {
                changingEvent?.Invoke();
            }
        }

        /// <summary>
        /// Raises the <see cref="Changed"/> event if change events are enabled.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (raiseChange)
            {
                changedEvent?.Invoke();
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Event raised whenever an item is added to the list.
        /// </summary>
        public event IndexedListItemDelegate<T> ItemAdded;

        /// <summary>
        /// Event raised whenever an item is removed from the list.
        /// </summary>
        public event IndexedListItemDelegate<T> ItemRemoved;

        /// <summary>
        /// Event raised whenever an item is about to be added to the list.
        /// </summary>
        public event IndexedListItemDelegate<T> BeforeItemAdded;

        /// <summary>
        /// Event raised whenever an item is about to be removed from the list.
        /// </summary>
        public event IndexedListItemDelegate<T> BeforeItemRemoved;

        /// <summary>
        /// Event raised whenever the collection is about to change.
        /// Both items added and removed at the same time will
        /// raise only one pair of <see cref="Changing"/> / <see cref="Changed"/>
        /// events.
        /// </summary>
        public event Action Changing
        {
            add
            {
                // Custom accessors keep raiseChange in step with the two delegates.
                changingEvent += value;
                // Any subscription turns change events on.
                raiseChange = true;
            }
            remove
            {
                changingEvent -= value;
                // Recomputed from both delegates, so change events stay on while either event has
                // a handler. After subscribing to both and removing the Changing handler, Changed
                // still fires.
                raiseChange = (changingEvent != null) || (changedEvent != null);
            }
        }

        /// <summary>
        /// Event raised whenever the collection was just changed.
        /// Both items added and removed at the same time will
        /// raise only one pair of <see cref="Changing"/> / <see cref="Changed"/>
        /// events.
        /// </summary>
        public event Action Changed
        {
            add
            {
                changedEvent += value;
                raiseChange = true;
            }
            remove
            {
                changedEvent -= value;
                raiseChange = (changingEvent != null) || (changedEvent != null);
            }
        }

        /// <summary>
        /// Gets an enumerator that will safely enumerate all the items
        /// in the collection (even if the collection is modified during
        /// enumeration).
        /// </summary>
        /// <returns>An enumerator that safely enumerates the items in the collection.</returns>
        /// <remarks>
        /// This is significantly slower to enumerate than <see cref="IEnumerable{T}.GetEnumerator"/>.
        /// </remarks>
        public IEnumerator<T> GetSafeEnumerator()
        {
            // The enumerator subscribes to this list's ItemAdded and ItemRemoved when created and
            // stays subscribed until disposed. foreach disposes it; manual use must call Dispose,
            // or the list keeps it reachable and calls it on every add and remove.
            return new SafeEnumerator(this);
        }

        /// <summary>
        /// Class representing an enumerator that keeps track of items added (and removed)
        /// during enumeration.
        /// </summary>
        private class SafeEnumerator : IEnumerator<T>
        {
            /// <summary>
            /// The current enumeration index.
            /// </summary>
            public int index;

            /// <summary>
            /// Backing list for this observable list.
            /// </summary>
            private ObservableList<T> list;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="list">List to safely enumerate.</param>
            public SafeEnumerator(ObservableList<T> list)
            {
                // -1 places the enumerator before the first item, as MoveNext expects.
                index = -1;
                this.list = list;
                list.ItemAdded += list_ItemAdded;
                list.ItemRemoved += list_ItemRemoved;
            }

            /// <summary>
            /// An item was added to the list.
            /// </summary>
            /// <param name="e">.</param>
            private void list_ItemAdded(IndexedListItemArgs<T> e)
            {
                // This check runs inside the adding call, after the item is already in the list,
                // so the exception reaches the code that added. Adds after the current position
                // are allowed and are visited later.
                if (e.Index <= index)
                {
                    throw new InvalidOperationException("Item added to list before an active enumerator position.");
                }
            }

            /// <summary>
            /// An item was removed from the list.
            /// </summary>
            /// <param name="e"></param>
            private void list_ItemRemoved(IndexedListItemArgs<T> e)
            {
                if (e.Index <= index)
                {
                    // Everything from e.Index on moved down one, so stepping back makes the next
                    // MoveNext land on the item that followed. At index 2, removing index 1 sets
                    // index to 1, and MoveNext then returns the item formerly at 3. Removing the
                    // current item works the same way.
                    index--;
                }
            }

            /// <summary>
            /// Gets the current value of the iteration.
            /// </summary>
            public T Current => list[index];

            /// <summary>
            /// Disposes and detach the enumerator from the list.
            /// </summary>
            public void Dispose()
            {
                // Detaches both handlers; calling Dispose again changes nothing.
                list.ItemAdded -= list_ItemAdded;
                list.ItemRemoved -= list_ItemRemoved;
            }

            /// <summary>
            /// Gets the current iterator value as an object.
            /// </summary>
            object IEnumerator.Current => Current;

            /// <summary>
            /// Moves on to the next element on the iteration.
            /// </summary>
            /// <returns></returns>
            public bool MoveNext()
            {
                index++;
                // Count is read on every step, so items appended during enumeration are visited.
                return index < list.Count;
            }

            /// <summary>
            /// Resets the iterator to its initial position.
            /// </summary>
            public void Reset()
            {
                // Reset keeps the handlers attached.
                index = -1;
            }
        }

        #endregion

        #region IList<T> Members

        /// <summary>
        /// Gets whether the list is read-only.
        /// </summary>
        bool ICollection<T>.IsReadOnly => false;

        #endregion

        #region IList Members

        /// <summary>
        /// Gets whether the the list is read only.
        /// </summary>
        bool IList.IsReadOnly => ((IList)list)?.IsReadOnly ?? false;

        /// <summary>
        /// Gets weather the list is of a fixed size.
        /// </summary>
        bool IList.IsFixedSize => ((IList)list)?.IsFixedSize ?? false;

        /// <summary>
        /// Gets a sync root for this collection.
        /// </summary>
        object ICollection.SyncRoot => ((ICollection)list)?.SyncRoot ?? null;

        /// <summary>
        /// Gets whether this collection is synchronized.
        /// </summary>
        bool ICollection.IsSynchronized => ((ICollection)list)?.IsSynchronized ?? false;

        /// <summary>
        /// Gets or sets an item a a given index in the list.
        /// </summary>
        /// <param name="index">The zero-based index of the item to get.</param>
        /// <returns>The value at the given index.</returns>
        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // A value of another type throws InvalidCastException; null throws when T is a
                // value type.
                this[index] = (T)value;
            }
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="value">The item to be added.</param>
        /// <returns>The index of the item.</returns>
        int IList.Add(object value)
        {
            // Returns the appended item's index, Count - 1.
            var item = (T)value;
            OnChanging();
            int index = AddItem(item);
            OnChanged();
            return index;
        }

        /// <summary>
        /// Determines whether the list contains a particular value.
        /// </summary>
        /// <param name="value">The value to be searched for inthe list.</param>
        /// <returns>If the value was found in the list.</returns>
        bool IList.Contains(object value)
        {
            return Contains((T)value);
        }

        /// <summary>
        /// Gets the index of a particular item in the list.
        /// </summary>
        /// <param name="value">The item to search for in the list.</param>
        /// <returns>The index of the item in the list.</returns>
        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        /// <summary>
        /// Inserts an item in the list at a given position.
        /// </summary>
        /// <param name="index">The index at which the item should be inserted.</param>
        /// <param name="value">The item to be inserted.</param>
        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="value">The item to be removed.</param>
        void IList.Remove(object value)
        {
            // The result of Remove is discarded.
            Remove((T)value);
        }

        /// <summary>
        /// Copies the items in the list to an array starting at a given position.
        /// </summary>
        /// <param name="array">The array to copy the items to.</param>
        /// <param name="index">The index at which to start copying to.</param>
        void ICollection.CopyTo(Array array, int index)
        {
            // The array must be a T[]; any other array type throws InvalidCastException.
            CopyTo((T[])array, index);
        }

        #endregion
    }
}
