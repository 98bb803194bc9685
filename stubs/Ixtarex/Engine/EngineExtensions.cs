// Stand-in for the Ixtarex engine's collection/enum extension methods (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public static class EngineExtensions
	{
		[ThreadStatic] static Random random;

		public static bool None<T>(this IEnumerable<T> source) => !source.Any();

		public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate) => !source.Any(predicate);

		public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			int index = 0;
			foreach (var item in source)
			{
				if (predicate(item))
					return index;
				index++;
			}
			return -1;
		}

		public static T MinByOrDefault<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector) => source.Any() ? source.MinBy(selector) : default(T);

		public static T MaxByOrDefault<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector) => source.Any() ? source.MaxBy(selector) : default(T);

		public static float ToPositiveAngle(this float degrees) => (degrees % 360f + 360f) % 360f;

		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			var list = source as IList<T> ?? source.ToList();
			if (list.Count == 0)
				throw new InvalidOperationException("Sequence contains no elements");
			return list[(random ??= new Random()).Next(list.Count)];
		}
	}

	public static class EnumExtensions
	{
		public static int ToInt(this Enum value) => Convert.ToInt32(value);
	}
}
