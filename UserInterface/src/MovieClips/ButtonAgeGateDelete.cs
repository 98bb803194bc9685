/*
 * A UIButton subclass with no fields of its own, whose fast-access members only pass requests on
 * to UIButton. fxb resolves names through a static table that is never filled, so each name goes
 * to UIButton.gec with level + 1. SetFastValue and GetFastValue forward nonzero levels to the base
 * and do nothing at level 0.
 */
using Ixtarex.Aspects;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class ButtonAgeGateDelete : UIButton, IFastAccess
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
        new protected static int fxb(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.ButtonAgeGateDelete.__FastAccessMap == null)
                UserInterface.MovieClips.ButtonAgeGateDelete.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.ButtonAgeGateDelete.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UIButton.gec(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
