/*
 * Adds no fields of its own to CheckBox, so its fast-access members only route requests. fwy keeps
 * an empty static table and sends every name to CheckBox's lookup one level higher, while the
 * getter and setter forward nonzero levels to the base.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using System.Runtime.CompilerServices;

namespace UserInterface.MovieClips
{
    public class AgeGateCheckBox : CheckBox, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // At level 0 the token is discarded: setting does nothing, and GetFastValue returns
            // null, with no exception.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
                _ = token;
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object obj = null;
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                _ = token;
            return obj;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fwy(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.AgeGateCheckBox.__FastAccessMap == null)
                UserInterface.MovieClips.AgeGateCheckBox.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.AgeGateCheckBox.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = CheckBox.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
