/*
 * Extends Slider with no fields or logic of its own. Its IFastAccess members pass nonzero-level
 * access on to the base, and gbz resolves every key through Slider.gea.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
	public class NarrativePhotoDragSlider : Slider, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Never receives entries, so every lookup in gbz misses.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#region Constructors

		public NarrativePhotoDragSlider()
		{
		}

		#endregion Constructors

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Forwards one step toward the base with level reduced by one. A write at level zero
			// is not stored.
			if (level != 0)
				base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
			else {
				int i = token;
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			int i;
			// Null at level zero.
			object ret = default;
			if (level != 0)
				ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
			else
				i = token;
			return ret;
		}

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gbz(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			// Always a miss, so the key goes to Slider.gea with level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = Slider.gea(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}
}
