/*
 * Another UITextField subclass with no fields of its own; it only adds fast-access members. Its
 * map is created empty, so every key lookup goes straight to UITextField, and any level-0 get or
 * set throws FastAccessException.
 */
#pragma warning disable 108,114

using System.Collections.Generic;
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class IAPCharacterPackLimited : UITextField, IFastAccess
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPCharacterPackLimited()
		{
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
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
				// The map is still built once, but every lookup misses and asks UITextField.gff
				// with the level raised by one; for example, level 0 becomes 1.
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
