/*
 * Adds no fields or behavior to UITextField beyond the fast-access members; IAPPack holds one as
 * its badge and sets its Label and Visible. Because this class owns no token, every fast-access
 * call at level 0 throws FastAccessException, and any other level or key goes on to UITextField.
 */
#pragma warning disable 108,114

using System.Collections.Generic;
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class IAPBadge : UITextField, IFastAccess
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPBadge()
		{
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 means this class itself; a higher level is handed to the base class one step
			// down, with the level lowered by one.
			if (level != 0)
			{
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
				return;
			}
			switch (token)
			{
			default:
				throw new FastAccessException(token);
			}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if (level != 0)
			{
				result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
				return result;
			}
			switch (token)
			{
			default:
				throw new FastAccessException(token);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(0);
			}
			int num;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				num = UITextField.gff(fastTokenKey, level + 1);
			}
			else
			{
				num |= (level << 24);
			}
			return num;
		}
	}
}
