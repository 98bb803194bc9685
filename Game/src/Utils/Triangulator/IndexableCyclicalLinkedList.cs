/*
 * Linked list with a wrapping index that finds the node by walking from First, so each lookup
 * takes time proportional to the index. IndexOf calls that lookup for every position.
 */
using System.Collections.Generic;

namespace Game.Utils.Triangulator
{
    internal class IndexableCyclicalLinkedList<T> : LinkedList<T>
    {
        public LinkedListNode<T> this[int index]
        {
            get
            {
                while (index < 0)
                    index = Count + index;
                if (index >= Count)
                    index %= Count;

                LinkedListNode<T> found = First;
                for (int i = 0; i < index; i++)
                    found = found.Next;

                return found;
            }
        }

        public void RemoveAt(int index) => Remove(this[index]);

        public int IndexOf(T item)
        {
            // Compares values with Equals and returns the first matching position, or -1 when
            // there is none.
            for (int i = 0; i < Count; i++)
                if (this[i].Value.Equals(item))
                    return i;

            return -1;
        }
    }
}
