/*
 * Draws an independent random element from the sequence on every call.
 */
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Game.Utils.Selectors
{
    public class RandomSelector<T> : ISelector<T>
    {
        public T Select(IEnumerable<T> elements) => elements.RandomElement();
    }
}
