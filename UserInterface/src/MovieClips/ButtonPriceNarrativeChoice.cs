/*
 * Extends UITextField with no state of its own. Its IFastAccess members pass field reads and
 * writes at a nonzero level down to the base, and its key lookup always falls through to
 * UITextField.gff.
 */
using Game;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class ButtonPriceNarrativeChoice : UITextField, Ixtarex.Aspects.IFastAccess
    {
		/// <summary>
		/// Holds no keys after gbw creates it, so lookups in gbw never succeed.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region Constructors

        public ButtonPriceNarrativeChoice()
        {
        }

        #endregion Constructors

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Each hand-off to the base lowers level by one. A level-zero write is dropped because
            // this class has no fields to set.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else {
                int i = token;
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int i;
            // Returns null at level zero, as ret keeps its default.
            object ret = default;
            if (level != 0)
                ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                i = token;
            return ret;
        }

		/// <summary>
		/// Locks on the type, so lazy creation of the empty map cannot run twice at once. The miss
		/// branch is always taken, passing level + 1 on to UITextField.gff.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int gbw(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
			int i;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UITextField.gff(fastTokenKey, level + 1); else i |= level << 24;
			return i;
		}

	}
}
