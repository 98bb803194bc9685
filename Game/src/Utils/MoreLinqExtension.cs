using System;
using System.Collections.Generic;
using System.Linq;
using Game.Rewards;
using Game.Scripts.Stages;

namespace Game.Utils
{
    public static class MoreLinqExtension
    {
        /// <summary>
        /// Returns the middle element of a sequence, always rounding up
        /// </summary>
        public static T Middle<T>(this IEnumerable<T> source)
        {
            int count = source.Count();
            int middleIdx = (count + 1)/2;
            return source.ElementAt(middleIdx - 1);
        }

        public static IEnumerable<IndexedValue<int, TSource>> Indexed<TSource>(this IEnumerable<TSource> source)
        {
            return source.Select((element, index) => new IndexedValue<int, TSource>(index, element));
        }

        /// <summary>
        /// Cartesian Product, where the resulting sequence is a tuple <T1,T2>
        /// </summary>
        public static IEnumerable<(T1,T2)> CartesianProduct<T1,T2>(this IEnumerable<T1> source, IEnumerable<T2> with)
        {
            return source.SelectMany(x => with, (x,y) => (x,y));
        }

        /// <summary>
        /// Cartesian Product, where the result of the second sequence is passed through to a resultSelector Func
        /// </summary>
        public static IEnumerable<TResult> CartesianProduct<T1, T2, TResult>(this IEnumerable<T1> source, IEnumerable<T2> with, Func<T1, T2, TResult> resultSelector)
        {
            return source.SelectMany(x => with, resultSelector);
        }

        /// <summary>
        /// Element access by index, with wraparound behavior. Always returns a value from the enumerable, [0..n)
        /// </summary>
        public static T ElementAtWrapAround<T>(this IEnumerable<T> source, int index)
        {
            return source.ElementAt(index.NormalizeIndex(source.Count()));
        }

        /// <summary>
        /// Element access by index, with wraparound behavior. Can return default(TSource), [0..n)
        /// </summary>
        public static T ElementAtOrDefaultWrapAround<T>(this IEnumerable<T> source, int index)
        {
            return source.ElementAtOrDefault(index.NormalizeIndex(source.Count()));
        }

        /// <summary>
        /// Flatten a sequence of sequences
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source) => source.SelectMany(x => x);

        /// <summary>
        /// Accepts a sequence of rewards, and returns a sequence of the same rewards, combining quantities of the same IReward.
        /// Can be used in place of ToDictionary()
        /// Note: this only works if there are zero rewards with duplicate item types.
        /// </summary>
        public static IEnumerable<QuantifiedReward> CombineRewards(this IEnumerable<QuantifiedReward> quantifiedRewards)
        {
            return quantifiedRewards.GroupBy(qr => qr.Reward, qr => qr.Amount)
                .Select(x => new QuantifiedReward(x.Key, x.Sum()));
        }

        /// <summary>
        /// Randomly order a collection.
        /// Note: This is not truly random - one shuffle will have a statistical bias
        /// </summary>
        public static IEnumerable<T> OrderRandomly<T>(this IEnumerable<T> collection)
        {
            System.Random rng = new System.Random();
            var copy = collection.ToList();
            while (copy.Count > 0)
            {
                var idx = rng.Next(copy.Count);
                yield return copy[idx];
                copy.RemoveAt(idx);
            }
        }

        /// <summary>
        /// Turns a collection of KeyValuePairs into a dictionary (equivalent to the other `ToDictionary` overload)
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            return source.ToDictionary((x) => x.Key, (x) => x.Value);
        }
    }
}
