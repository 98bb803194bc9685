/*
 * Ordered list in which adding an item that is already present moves it to the end, so Top is the
 * most recently added item, or default(T) when the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Collections
{
    public class History<T> : IEnumerable<T>
    {
        private readonly List<T> items;
        public T Top => items.LastOrDefault();

        public History()
        {
            items = new List<T>();
        }

        /// <summary>
        /// Duplicates in the given collection are kept as they are; only Add removes earlier
        /// copies.
        /// </summary>
        public History(IEnumerable<T> collection)
        {
            items = new List<T>(collection);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Remove(T item)
        {
            return items.Remove(item);
        }

        public void Add(T item)
        {
            // List.Remove drops only the first equal item; for example, [a, b, c] after Add(a)
            // becomes [b, c, a].
            items.Remove(item);
            items.Add(item);
        }

        #region Enumerator

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }
}
