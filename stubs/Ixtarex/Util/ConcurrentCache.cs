// Stand-in for the Ixtarex concurrent cache (engine library absent).
using System;
using System.Collections.Concurrent;

namespace Ixtarex.Util
{
	public class ConcurrentCache<TKey, TValue>
	{
		readonly ConcurrentDictionary<TKey, TValue> items = new ConcurrentDictionary<TKey, TValue>();

		public TValue GetOrAdd(TKey key, Func<TKey, TValue> factory) => items.GetOrAdd(key, factory);

		public void Clean(Func<TValue, bool> predicate)
		{
			foreach (var pair in items)
				if (predicate(pair.Value))
					((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<TKey, TValue>>)items).Remove(pair);
		}
	}
}
