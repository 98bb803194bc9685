/*
 * Picks one element of type T from a sequence of candidates.
 */
using System.Collections.Generic;

namespace Game.Utils.Selectors
{
    public interface ISelector<T>
    {
        T Select(IEnumerable<T> elements);
    }
}
