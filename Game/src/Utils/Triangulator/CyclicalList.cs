/*
 * List whose indexer wraps any index into range, so -1 reads the last element and Count reads the
 * first. With five items, 7 reads item 2 and -6 reads item 4.
 */
using System.Collections;
using System.Collections.Generic;

namespace Game.Utils.Triangulator
{
    internal class CyclicalList<T> : List<T>
    {
        /// <summary>
        /// Declared with new, so the wrapping applies only through a CyclicalList-typed reference,
        /// not through List&lt;T&gt; or IList&lt;T&gt;.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                while (index < 0)
                    index = Count + index;
                if (index >= Count)
                    index %= Count;

                return base[index];
            }
            set
            {
                while (index < 0)
                    index = Count + index;
                if (index >= Count)
                    index %= Count;

                base[index] = value;
            }
        }

        public CyclicalList() : base() { }
        public CyclicalList(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Removes the first element equal to the one at the wrapped index.
        /// </summary>
        public new void RemoveAt(int index) => Remove(this[index]);
    }
}
