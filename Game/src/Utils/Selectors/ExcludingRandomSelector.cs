/*
 * Picks random elements without repeats. Each pick is drawn from elements not returned before, and
 * once every element of the given sequence has been returned, the history is cleared and the whole
 * sequence is used again. The history is kept across calls, even when different sequences are
 * passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Utils.Selectors
{
    public class ExcludingRandomSelector<T> : ISelector<T>
    {
        private readonly List<T> selectedElements = new List<T>();

        public T Select(IEnumerable<T> elements) => ExcludingRandomElement(elements);

        private T ExcludingRandomElement(IEnumerable<T> elements)
        {
            IEnumerable<T> targetElements = GetUnselectedElements(elements);
            T element = targetElements.RandomElement();
            selectedElements.Add(element);

            return element;
        }

        private IEnumerable<T> GetUnselectedElements(IEnumerable<T> elements)
        {
            // Except is deferred and also removes duplicates within the input. It reads
            // selectedElements when it is enumerated, which happens before the Add in
            // ExcludingRandomElement.
            IEnumerable<T> elementsLeft = elements.Except(selectedElements);

            if (elementsLeft.Any())
            {
                return elementsLeft;
            }
            else
            {
                selectedElements.Clear();
                return elements;
            }
        }
    }
}
