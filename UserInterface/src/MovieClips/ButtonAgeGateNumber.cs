/*
 * Another UIButton subclass that declares no fields, so fast access by token has nothing to serve
 * at this level. The setter ignores level-0 tokens and the getter returns null for them, while
 * nonzero levels are handed to the base with one subtracted.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class ButtonAgeGateNumber : UIButton, IFastAccess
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
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                _ = token;
            return obj;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fxa(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.ButtonAgeGateNumber.__FastAccessMap == null)
                UserInterface.MovieClips.ButtonAgeGateNumber.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.ButtonAgeGateNumber.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UIButton.gec(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
