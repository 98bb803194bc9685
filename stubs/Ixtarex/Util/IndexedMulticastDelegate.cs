// Stand-in for the Ixtarex indexed multicast delegate (engine library absent): an ordered, copy-on-write handler list.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixtarex.Util
{
	public class IndexedMulticastDelegate<T> : IEnumerable<T> where T : Delegate
	{
		T[] handlers = Array.Empty<T>();
		readonly object sync = new object();

		public void Add(T handler)
		{
			if (handler == null) return;
			lock (sync)
			{
				var copy = new T[handlers.Length + 1];
				handlers.CopyTo(copy, 0);
				copy[handlers.Length] = handler;
				handlers = copy;
			}
		}

		public void Remove(T handler)
		{
			lock (sync)
			{
				int index = Array.LastIndexOf(handlers, handler);
				if (index < 0) return;
				var copy = new T[handlers.Length - 1];
				Array.Copy(handlers, 0, copy, 0, index);
				Array.Copy(handlers, index + 1, copy, index, handlers.Length - index - 1);
				handlers = copy;
			}
		}

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)handlers).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
