/*
 * Adds nothing to UITextField beyond the fast-access plumbing, which forwards everything. fww
 * sends each name key to UITextField.gff at level + 1, and SetFastValue and GetFastValue pass
 * nonzero levels down with one subtracted. Level 0 is a no-op that reads as null.
 */
using Ixtarex.Aspects;
using System.Runtime.CompilerServices;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class TextButtonConfirm558x199 : UITextField, IFastAccess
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
        new protected static int fww(FastTokenKey fastTokenKey, int level)
        {
            // Lazily creates an empty private table, and because nothing is ever added, the lookup
            // below always falls through to the base.
            if (UserInterface.MovieClips.TextButtonConfirm558x199.__FastAccessMap == null)
                UserInterface.MovieClips.TextButtonConfirm558x199.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(0);
            int num;
            if (!UserInterface.MovieClips.TextButtonConfirm558x199.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = UITextField.gff(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
