/*
 * Returns a sequence's elements in order, keeping its position between calls. With three elements,
 * successive calls give indices 0, 1, 2, 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace Game.Utils.Selectors
{
    public class SequentialSelector<T> : ISelector<T>
    {
        /// <summary>
        /// Starts at -1 so the first step lands on index 0. An empty sequence makes the modulo in
        /// StepCurrentElementIndex divide by zero.
        /// </summary>
        private int currentElementIndex = -1;

        public T Select(IEnumerable<T> elements) => NextElement(elements);

        private T NextElement(IEnumerable<T> Elements)
        {
            StepCurrentElementIndex(Elements.Count());

            return Elements.ElementAt(currentElementIndex);
        }

        private void StepCurrentElementIndex(int stepLimit)
        {
            currentElementIndex++;
            currentElementIndex %= stepLimit;
        }
    }
}
