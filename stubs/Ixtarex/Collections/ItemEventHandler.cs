// Stand-in for the Ixtarex engine's item event handler and arguments (engine library absent).
using System;

namespace Ixtarex.Collections
{
    public delegate void ItemEventHandler<T>(object sender, ItemEventArgs<T> e);

    public class ItemEventArgs<T> : EventArgs
    {
        public ItemEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
