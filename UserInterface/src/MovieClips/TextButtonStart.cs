/*
 * Extends UITextField with nothing beyond the IFastAccess members. Field access at a nonzero level
 * is passed to the base, and gbu resolves every key through UITextField.gff, because its own map
 * holds no keys.
 */
using Game;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Components;
using Ixtarex.Logs;

namespace UserInterface.MovieClips
{
    public class TextButtonStart : UITextField, Ixtarex.Aspects.IFastAccess
    {
		/// <summary>
		/// Never gains entries, so TryGetValue in gbu always fails.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region Constructors

        public TextButtonStart()
        {
        }

        #endregion Constructors

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Hands the write one level toward the base. At level zero the value is not kept.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else {
                int i = token;
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int i;
            // Returns null at level zero.
            object ret = default;
            if (level != 0)
                ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                i = token;
            return ret;
        }

		/// <summary>
		/// Synchronized on a static method locks on the type, so lazy creation and lookup do not
		/// interleave. Each key is passed to UITextField.gff with level + 1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gbu(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}
}
