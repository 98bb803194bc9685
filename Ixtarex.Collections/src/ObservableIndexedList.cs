using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Collections
{
    /// <summary>
    /// Represents a <see cref="IList{T}"/> that also implements 
    /// <see cref="ObservableCollection{T}"></see>. 
    /// This list also maintains a fast map to indices of items. 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableIndexedList<T> : ObservableCollection<T>, IList<T>, IList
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
        /// Maps from each item to its index in the backing list.
        /// </summary>
        private Dictionary<T, int> indices;
       
        /// <summary>
        /// Constructor.
        /// </summary>
        public ObservableIndexedList()
        {
            // Unlike ObservableList, the list and the index map always exist. The map keeps one
            // entry per distinct item, so it describes positions only while items are unique.
            raiseChange = false;
            list = new List<T>();
            indices = new Dictionary<T, int>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="observer">Observer that should listen for collection events.</param>
        public ObservableIndexedList(ICollectionObserver<T> observer) : base(observer)
        {
            raiseChange = false;
            list = new List<T>();
            indices = new Dictionary<T, int>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="capacity">Initial capacity of the list.</param>
        public ObservableIndexedList(int capacity)
        {
            raiseChange = false;
            list = new List<T>(capacity);
            // Both stores are sized to the capacity.
            indices = new Dictionary<T, int>(capacity);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="collection">Items that should be added to the list.</param>
        public ObservableIndexedList(IEnumerable<T> collection)
        {
            raiseChange = false;
            // Initial items are copied without raising any event.
            list = new List<T>(collection);
            indices = new Dictionary<T, int>(list.Count);
            // Later positions overwrite earlier ones: [a, b, a] maps a to 2 and b to 1.
            for (int i = 0; i < list.Count; i++)
            {
                indices[list[i]] = i;
            }
        }

        #region IList<T> Members

        /// <summary>
        /// Determines the index of an item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int IndexOf(T item)
        {
            // Constant-time lookup through the map instead of a scan. A null item throws
            // ArgumentNullException.
            return indices.TryGetValue(item, out int result) ? result : -1;
        }

        /// <summary>
        /// Determines the index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindIndex(Predicate<T> predicate)
        {
            // Predicates cannot use the map, so these scan the list.
            return list.FindIndex(predicate);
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
            return list.FindIndex(startIndex, predicate);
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
            return list.FindIndex(startIndex, count, predicate);
        }

        /// <summary>
        /// Determines the last index of an item that matches a custom predicate. 
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The index of the item in the list.</returns>
        /// <remarks>returns -1 if the item was not found.</remarks>
        public int FindLastIndex(Predicate<T> predicate)
        {
            return list.FindLastIndex(predicate);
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
            return list.FindLastIndex(startIndex, predicate);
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
            return list.FindLastIndex(startIndex, count, predicate);
        }

        /// <summary>
        /// Inserts an item at a given index in the list.
        /// </summary>
        /// <param name="index">The index to insert the item at.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, T item)
        {
            if (index <= list.Count)
            {
                OnChanging();
            }
            // The insert shifts later items. OnItemAdded rewrites their map entries from index
            // onward before any handler runs.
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
            RemoveAt(index, false);
        }

        /// <summary>
        /// Removes an item from the list at a particular index.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        /// <param name="skipUpdate">An indication whether to skip update of the indices.</param>
        public void RemoveAt(int index, bool skipUpdate)
        {
            // Reading the item first makes a bad index throw before any event. A skipUpdate of
            // true leaves the entries after index stale; Clear passes it because it clears the map
            // afterwards.
            var item = list[index];
            OnChanging();
            OnBeforeItemRemoved(item, index);
            list.RemoveAt(index);
            // This overload updates the map, then raises the removal events.
            OnItemRemoved(item, index, skipUpdate);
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
                // The old entry is removed before the new one is written, so replacing an item
                // with itself leaves it mapped. No item or change events are raised.
                indices.Remove(list[index]);
                list[index] = value;
                indices[value] = index;
            }
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // Changing precedes the append, and Changed follows it.
            OnChanging();
            AddItem(item);
            OnChanged();
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            if (list.Any())
            {
                OnChanging();
                // Removing from the end means no remaining item shifts, so no entries need
                // rewriting. Clearing [a, b, c]
                // removes c at 2, b at 1 and a at 0.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    RemoveAt(i, true);
                }
                // Drops whatever entries remain once the list is empty.
                indices.Clear();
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
            // Membership comes from the map alone.
            return indices.TryGetValue(item, out int index);
        }

        /// <summary>
        /// Copies the items in the list to an array starting at a given index.
        /// </summary>
        /// <param name="array">The array to copy the items to.</param>
        /// <param name="arrayIndex">The index to start copying to.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        public int Count => list.Count;

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <returns>If the item was removed.</returns>
        /// <remarks>If the item does not exist in the list returns false.</remarks>
        public bool Remove(T item)
        {
            if (!Contains(item))
            {
                return false;
            }
            OnChanging();
            RemoveItem(item);
            OnChanged();
            return true;
        }

        /// <summary>
        /// Gets an enumerator for enumerating items in the list with values.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Gets whether the list is read-only.
        /// </summary>
        bool ICollection<T>.IsReadOnly => false;

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Gets an enumerator for enumerating items in the list.
        /// </summary>
        /// <returns>An enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <param name="skipUpdate">An indication whether to skip update of item indices.</param>
        /// <returns>If the item was removed.</returns>
        /// <remarks>If the item does not exist in the list returns false.</remarks>
        private bool RemoveItem(T item, bool skipUpdate = false)
        {
            // The position comes from the map.
            int index = IndexOf(item);
            if (index != -1)
            {
                RemoveAt(index, skipUpdate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool AddItem(T item)
        {
            // The new item goes to index Count. With 3 items it lands at 3, and both events report
            // 3.
            OnBeforeItemAdded(item, list.Count);
            list.Add(item);
            OnItemAdded(item, list.Count - 1);
            return true;
        }

        #endregion

        #region ObservableCollection<T> Members

        /// <summary>
        /// Whenever an item is added raises the <see cref="ItemAdded"/> event.
        /// </summary>
        /// <param name="item">The item that was added to the list.</param>
        /// <param name="index">The index at which the item was added.</param>
        protected override void OnItemAdded(T item, int index)
        {
            // Rewrites entries from the insertion point to the end: appending touches one entry,
            // and inserting at 0 rewrites all of them. Inserting x at 1 in [a, b, c] maps x to 1,
            // b to 2 and c to 3. The map is current before the observer and handlers run.
            for (int i = index; i < list.Count; i++)
            {
                indices[list[i]] = i;
            }
            base.OnItemAdded(item, index);
            if (ItemAdded != null)
            {
                ItemAdded(new IndexedListItemArgs<T>() { Item = item, Index = index });
            }
        }

        /// <summary>
        /// Whenever an item was removed raises the <see cref="ItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that was removed from the list.</param>
        /// <param name="index">The index at which the item was removed.</param>
        protected override void OnItemRemoved(T item, int index)
        {
            // Leaves the map alone; the private overload updates it before calling this.
            base.OnItemRemoved(item, index);
            if (ItemRemoved != null)
            {
                ItemRemoved(new IndexedListItemArgs<T>() { Item = item, Index = index });
            }
        }

        /// <summary>
        /// Whenever an item was removed raises the <see cref="ItemRemoved"/> event.
        /// </summary>
        /// <param name="item">The item that was removed from the list.</param>
        /// <param name="index">The index at which the item was removed.</param>
        /// <param name="skipUpdate">An indication whether to skip update of indice.</param>
        private void OnItemRemoved(T item, int index, bool skipUpdate)
        {
            // The removed item's entry goes first. Later items, now shifted down, then get their
            // new positions: removing b from [a, b, c, d] maps c to 1 and d to 2.
            indices.Remove(item);
            if (!skipUpdate)
            {
                for (int i = index; i < list.Count; i++)
                {
                    indices[list[i]] = i;
                }
            }
            // Two arguments resolve to the protected override, which raises the events.
            OnItemRemoved(item, index);
        }

        /// <summary>
        /// Whenever an item is about to be added raises the <see cref="BeforeItemAdded"/>
        /// event.
        /// </summary>
        /// <param name="item">The item to be added to the list.</param>
        /// <param name="index">The index at which the item will be added.</param>
        protected override void OnBeforeItemAdded(T item, int index)
        {
            // Observer first, then BeforeItemAdded handlers. The map still shows the old positions
            // here.
            base.OnBeforeItemAdded(item, index);
            if (BeforeItemAdded != null)
            {
                BeforeItemAdded(new IndexedListItemArgs<T>() { Item = item, Index = index });
            }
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
            if (BeforeItemRemoved != null)
            {
                BeforeItemRemoved(new IndexedListItemArgs<T>() { Item = item, Index = index });
            }
        }

        /// <summary>
        /// Raises the <see cref="Changing"/> event if change events are enabled.
        /// </summary>
        protected virtual void OnChanging()
        {
            // Both the flag and a handler are required.
            if (raiseChange && changingEvent != null)
            {
                changingEvent();
            }
        }

        /// <summary>
        /// Raises the <see cref="Changed"/> event if change events are enabled.
        /// </summary>
        protected virtual void OnChanged()
        {
            if (raiseChange && changedEvent != null)
            {
                changedEvent();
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
                changingEvent += value;
                // Any subscription turns change events on.
                raiseChange = true;
            }
            remove
            {
                changingEvent -= value;
                // Recomputed from both delegates, so change events stay on while either event has
                // a handler.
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
            // The enumerator stays subscribed to ItemAdded and ItemRemoved until disposed. foreach
            // disposes it; manual use must call Dispose.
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
            private ObservableIndexedList<T> list;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="list">List to safely enumerate.</param>
            public SafeEnumerator(ObservableIndexedList<T> list)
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
            /// <param name="e"></param>
            private void list_ItemAdded(IndexedListItemArgs<T> e)
            {
                if (e.Index <= index)
                {
                    // Thrown inside the adding call after the item is in the list. Adds after the
                    // current position are allowed and are visited later.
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
                    // Later items moved down one, so stepping back makes the next MoveNext land on
                    // the item that followed the removed one.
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

        #region IList Members

        /// <summary>
        /// Gets whether the the list is read only.
        /// </summary>
        bool IList.IsReadOnly => ((IList)list).IsReadOnly;

        /// <summary>
        /// Gets weather the list is of a fixed size.
        /// </summary>
        bool IList.IsFixedSize => ((IList)list).IsFixedSize;

        /// <summary>
        /// Gets a sync root for this collection.
        /// </summary>
        object ICollection.SyncRoot => ((ICollection)list).SyncRoot;

        /// <summary>
        /// Gets whether this collection is synchronized.
        /// </summary>
        bool ICollection.IsSynchronized => ((ICollection)list).IsSynchronized;

        /// <summary>
        /// Gets or sets an item a a given index in the list.
        /// </summary>
        /// <param name="index">The zero-based index of the item to get.</param>
        /// <returns>The value at the given index.</returns>
        object IList.this[int index]
        {
            get
            {
                return ((IList)list)[index];
            }
            set
            {
                // The old entry goes first, so writing the same item back keeps it mapped. No
                // events are raised.
                indices.Remove(list[index]);
                ((IList)list)[index] = value;
                // The cast throws for a value of another type.
                indices[(T)value] = index;
            }
        }

        /// <summary>
        /// Adds an item to the list.
        /// </summary>
        /// <param name="value">The item to be added.</param>
        /// <returns>The index of the item.</returns>
        int IList.Add(object value)
        {
            // Returns the position from the map, which for a unique item is the last index, Count
            // - 1.
            Add((T)value);
            return IndexOf((T)value);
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
            ((ICollection)list).CopyTo(array, index);
        }

        #endregion
    }
}
