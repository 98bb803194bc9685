/*
 * A component exposing a ForceGC verb that runs a full garbage collection and then waits for
 * pending finalizers. Its IFastAccess members hold no values of their own. Unknown tokens and
 * non-zero levels are forwarded to the base Component with the level adjusted.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.Runtime.CompilerServices;

namespace Game.Utils
{
	public class GarbageCollector : Ixtarex.Engine.Component, Ixtarex.Aspects.IFastAccess
	{
		[Ixtarex.Util.Verb]
		public void ForceGC()
		{
			System.GC.Collect();
			// This blocks until the finalizers queued by the collection have run.
			System.GC.WaitForPendingFinalizers();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int SetFastAccess(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
			int newValue;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out newValue))
			{
				// Keys not in the map are resolved by the base class one level up.
				newValue = Ixtarex.Engine.Component.SetFastAccess(fastTokenKey, level + 1);
			}
			else
			{
				// The level is packed into the bits from 24 upward of the stored value.
				newValue |= (level << 24);
			}
			return newValue;
		}

		static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 addresses this class, which stores nothing. Higher levels go to the ancestor
			// with the level decremented.
			if (level != 0)
			{
				base.SetAncestorFastValue(token, level - 1, value);
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetAncestorFastValue(token, level - 1);
			}
			return null;
		}
	}
}
