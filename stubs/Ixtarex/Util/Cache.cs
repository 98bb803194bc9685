// Stand-in for the Ixtarex engine's memoization helper (engine library absent).
using System;
using System.Collections.Concurrent;

namespace Ixtarex.Util
{
    public static class Cache
    {
        public static Func<TKey, TValue> MemoizeConcurrent<TKey, TValue>(Func<TKey, TValue> function)
        {
            var values = new ConcurrentDictionary<TKey, TValue>();
            return key => key == null ? function(key) : values.GetOrAdd(key, function);
        }
    }
}
