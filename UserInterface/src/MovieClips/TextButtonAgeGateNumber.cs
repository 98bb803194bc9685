/*
 * A UITextField subclass whose fast-access layer owns no fields, so its only job is to pass token
 * requests on to UITextField. fwz answers name lookups from UITextField.gff with the level raised
 * by one. The getter and setter lower nonzero levels by one for the base.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class TextButtonAgeGateNumber : UITextField, IFastAccess
    {
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Writes at level 0 are dropped silently, unlike the classes with fields of their own,
            // which throw FastAccessException for unknown tokens.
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
        new protected static int fwz(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.TextButtonAgeGateNumber.__FastAccessMap == null)
                UserInterface.MovieClips.TextButtonAgeGateNumber.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.TextButtonAgeGateNumber.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UITextField.gff(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
