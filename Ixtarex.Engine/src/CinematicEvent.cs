/*
 * Event data for a cinematic change: the affected item, an index supplied by the raiser, and
 * whether views should refresh, which defaults to true.
 */
using System;

namespace Ixtarex.Engine
{
    public class CinematicEvent<T>: EventArgs
    {
        public T Item { get; protected set; }
        public int Index { get; protected set; }
        public bool UpdateView { get; protected set; }

        public CinematicEvent(T item, int index, bool updateView = true)
        {
            Item = item;
            Index = index;
            UpdateView = updateView;
        }
    }
}
