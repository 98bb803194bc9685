// Stand-in for the Ixtarex engine's vector sum/average extensions (native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public static class VectorEnumerableExtensions
    {
        public static Vector2 Sum(this IEnumerable<Vector2> source)
        {
            Vector2 sum = Vector2.Zero;
            foreach (var v in source) sum += v;
            return sum;
        }

        public static Vector2 Average(this IEnumerable<Vector2> source)
        {
            Vector2 sum = Vector2.Zero;
            int n = 0;
            foreach (var v in source) { sum += v; n++; }
            if (n == 0)
                throw new InvalidOperationException("Sequence contains no elements");
            return sum / n;
        }

        public static Vector3 Average(this IEnumerable<Vector3> source)
        {
            Vector3 sum = Vector3.Zero;
            int n = 0;
            foreach (var v in source) { sum += v; n++; }
            if (n == 0)
                throw new InvalidOperationException("Sequence contains no elements");
            return sum / n;
        }

        public static Vector2 Average<T>(this IEnumerable<T> source, Func<T, Vector2> selector) => Average(System.Linq.Enumerable.Select(source, selector));
        public static Vector3 Average<T>(this IEnumerable<T> source, Func<T, Vector3> selector) => Average(System.Linq.Enumerable.Select(source, selector));
    }
}
