/*
 * Extends UIButton with no fields or behaviour of its own beyond the IFastAccess lookup members.
 * Every field access and every key lookup that reaches this class is passed one level up to
 * UIButton, so the class adds nothing to the data it exposes.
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
    /// <summary>
    /// ButtonLotteryWatchVideo is a class used by /DesignFilesLibrary/UI/LotteryWheel.fla.
    /// It shows a button to play the video to get
    /// a small amount of lottery tickets
    /// </summary>
    public class ButtonLotteryWatchVideo : UIButton, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Created empty by gbt on first use and never filled, so every TryGetValue against it
        /// misses.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region Constructors

        public ButtonLotteryWatchVideo()
        {
        }

        #endregion Constructors

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the request belongs further up the base chain, so it is handed
            // to the base with level lowered by one. At level zero the value is not stored.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else {
                int i = token;
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int i;
            // ret keeps its default of null when level is zero, so a request aimed at this class
            // itself returns null.
            object ret = default;
            if (level != 0)
                ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                i = token;
            return ret;
        }

        /// <summary>
        /// On a static method, Synchronized locks on the type, so creating the map and looking keys
        /// up happen for one caller at a time. A missed key goes to UIButton.gec with level + 1 to
        /// count the step up to the base.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int gbt(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
            int i;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = UIButton.gec(fastTokenKey, level + 1); else i |= level << 24;
            return i;
        }

    }
}
