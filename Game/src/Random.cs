/*
 * Keeps one RandomGenerator per RandomType in a static registry filled by Init, and routes draws,
 * weighted picks, picks and shuffles to the registered generator. A type that was never registered
 * makes the dictionary lookup throw KeyNotFoundException. RandomGenerator itself only stores a
 * seed and declares the draws, which subclasses implement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Game
{
    public abstract class RandomGenerator
    {
        protected int seed;

        /// <summary>
        /// Without a seed, the current millisecond is used, so the seed is a value from 0 to 999.
        /// </summary>
        protected RandomGenerator() : this(DateTime.Now.Millisecond)
        {
        }

        protected RandomGenerator(int seed)
        {
            this.seed = seed;
        }

        public int GetSeed() => seed;

        public abstract int Next();
        public abstract double NextDouble();
        public abstract int Range(int minValue, int maxValue);
        public abstract int Range(int maxValue);
        public abstract float Range(float minValue, float maxValue);
        public abstract float Range(float maxValue);

        public abstract void Reset();
    }

    public static class Random
    {
        private static Dictionary<RandomType, RandomGenerator> dict = new Dictionary<RandomType, RandomGenerator>();

        public static void Init(RandomType type, RandomGenerator rng)
        {
            // Replaces any generator already registered for this type.
            dict[type] = rng;
        }

        private static bool AllValid<T>(T t)
        {
            return true;
        }

        public static T WeightedPick<T>(this IEnumerable<T> itemContainer, Func<T, int> weightSelector, Func<T, bool> itemValidator = null, RandomType type = RandomType.Default)
        {
            // A null validator becomes AllValid, so every item counts.
            return WeightedPick(itemContainer, weightSelector, itemValidator ?? AllValid, dict[type]);
        }

        public static T WeightedPick<T>(IEnumerable<T> itemContainer, Func<T, int> weightSelector, Func<T, bool> itemValidator, RandomGenerator rng)
        {
            var generator = rng ?? dict[RandomType.Default];

            int randomizedIndex = -1;
            // The container is enumerated up to three times (sum, walk, ElementAtOrDefault), so it
            // needs the same order each time. The walk index also counts invalid items, so it
            // addresses the original container.
            int sumWeights = itemContainer.Where(itemValidator).Sum(weightSelector);
            // If the valid weights sum to 0 or less, the index stays -1 and ElementAtOrDefault
            // returns default(T).
            if (sumWeights > 0)
            {
                var random = generator.Range(sumWeights);

                foreach (var item in itemContainer)
                {
                    ++randomizedIndex;
                    if (itemValidator(item))
                    {
                        // Weights A=2, B invalid and C=3 sum to 5. A draw of 3 becomes 1 after A,
                        // skips B, and goes negative at C, which picks index 2.
                        random -= weightSelector(item);
                        if (random < 0)
                            break;
                    }
                }
            }

            return itemContainer.ElementAtOrDefault(randomizedIndex);
        }

        internal static Dictionary<RandomType, int> GetSeedInfo()
        {
            var dictionary = new Dictionary<RandomType, int>();
            foreach (var kvp in dict)
            {
                dictionary[kvp.Key] = kvp.Value.GetSeed();
            }

            return dictionary;
        }

        public static T Pick<T>(this IEnumerable<T> itemContainer, RandomType type = RandomType.Default)
        {
            return Pick(itemContainer, dict[type]);
        }

        public static T Pick<T>(IEnumerable<T> itemContainer, RandomGenerator rng)
        {
            var generator = rng ?? dict[RandomType.Default];

            // The index goes to ElementAtOrDefault, so an index outside the container yields
            // default(T).
            var randomizedIndex = generator.Range(itemContainer.Count());

            return itemContainer.ElementAtOrDefault(randomizedIndex);
        }

        public static int Next(RandomType type = RandomType.Default)
        {
            return dict[type].Next();
        }

        public static double NextDouble(RandomType type = RandomType.Default)
        {
            return dict[type].NextDouble();
        }

        public static int Range(int minValue, int maxValue, RandomType type = RandomType.Default)
        {
            return dict[type].Range(minValue, maxValue);
        }

        public static int Range(int maxValue, RandomType type = RandomType.Default)
        {
            return dict[type].Range(maxValue);
        }

        public static float Range(float minValue, float maxValue, RandomType type = RandomType.Default)
        {
            return dict[type].Range(minValue, maxValue);
        }

        public static float Range(float maxValue, RandomType type = RandomType.Default)
        {
            return dict[type].Range(maxValue);
        }

        public static void Reset(RandomType type = RandomType.Default)
        {
            dict[type].Reset();
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until enumeration, and each new enumeration
        /// reshuffles with fresh draws.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> itemContainer, RandomType type = RandomType.Default)
        {
            var numOfElements = itemContainer.Count();

            var indices = Enumerable.Range(0, numOfElements).ToArray();

            // Fisher-Yates over indices: each pass draws a position among the first numOfElements,
            // then swaps it into the last unshuffled slot.
            while (numOfElements > 1)
            {
                var randomizedIndex = Range(numOfElements, type);
                --numOfElements;

                var tmp = indices[randomizedIndex];
                indices[randomizedIndex] = indices[numOfElements];
                indices[numOfElements] = tmp;
            }

            foreach (var idx in indices)
            {
                // For a non-list source, ElementAt walks from the start for each index.
                yield return itemContainer.ElementAt(idx);
            }

        }
    }
}
