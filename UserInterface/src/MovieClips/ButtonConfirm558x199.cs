/*
 * Extends UIButtonConfirm without adding fields, so its fast-access members only delegate. Names
 * resolve through UIButtonConfirm.geg one level up, and reads and writes with a nonzero level go
 * to the base with the level reduced by one.
 */
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class ButtonConfirm558x199 : UIButtonConfirm, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
                _ = token;
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object obj = null;
            // Level 0 has no fields here, so obj keeps its initial null and is returned.
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                _ = token;
            return obj;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fwv(FastTokenKey fastTokenKey, int level)
        {
            // Created with capacity 0 because no names are ever added, and the Synchronized
            // attribute keeps this check-and-create from racing.
            if (UserInterface.MovieClips.ButtonConfirm558x199.__FastAccessMap == null)
                UserInterface.MovieClips.ButtonConfirm558x199.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.ButtonConfirm558x199.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UIButtonConfirm.geg(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
