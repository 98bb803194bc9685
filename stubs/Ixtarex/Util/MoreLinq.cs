// Stand-in for the Ixtarex LINQ helpers (engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public static class MoreLinq
	{
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
		}

		public static int IndexOf<T>(this IEnumerable<T> source, T value)
		{
			int index = 0;
			var comparer = EqualityComparer<T>.Default;
			foreach (var item in source)
			{
				if (comparer.Equals(item, value))
					return index;
				index++;
			}
			return -1;
		}

		public static IEnumerable<T> Yield<T>(this T item)
		{
			yield return item;
		}
	}
}
