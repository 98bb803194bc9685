// Stand-in for the Ixtarex engine's collection/enum extension methods (engine library absent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	public static class EngineExtensions
	{
		[ThreadStatic] static Random random;

		public static T RandomElement<T>(this IEnumerable<T> source)
		{
			var list = source as IList<T> ?? source.ToList();
			if (list.Count == 0)
				throw new InvalidOperationException("Sequence contains no elements");
			return list[(random ??= new Random()).Next(list.Count)];
		}

		public static int ToInt(this Enum value) => Convert.ToInt32(value);
	}
}
