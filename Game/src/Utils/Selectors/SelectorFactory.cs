/*
 * Maps a selector kind to a new selector for element type T. Each call returns a fresh instance,
 * so stateful selectors never share their position or history. A value outside the enum yields
 * null.
 */
namespace Game.Utils.Selectors
{
    public class SelectorFactory
    {
        public enum SelectorType { Sequential, Random, ExcludingRandom }

        public static ISelector<T> CreateSelector<T>(SelectorType selectorType)
        {
            switch (selectorType)
            {
                case SelectorType.Sequential:
                    return new SequentialSelector<T>();

                case SelectorType.Random:
                    return new RandomSelector<T>();

                case SelectorType.ExcludingRandom:
                    return new ExcludingRandomSelector<T>();

                default:
                    return null;
            }
        }
    }
}
