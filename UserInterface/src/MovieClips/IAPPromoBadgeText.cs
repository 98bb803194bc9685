/*
 * A UITextField for promo badge text whose only own behavior is setting tf's AntiSpillType to True
 * when it is built. It owns no fast-access fields, so level-0 calls throw and other lookups go to
 * UITextField.
 */
#pragma warning disable 108,114

using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class IAPPromoBadgeText : UITextField, IFastAccess
	{
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		public IAPPromoBadgeText() {
			// The UITextField constructor always runs before this body, so this value replaces any
			// AntiSpillType the base constructor set.
			tf.AntiSpillType = AntiSpillType.True;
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
