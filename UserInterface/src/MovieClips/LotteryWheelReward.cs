/*
 * A movie clip holding two child parts, an icon and a text field, that IFastAccess can read and
 * write by number instead of by name. gbr turns a class-and-field key into token 1 for icon or 2
 * for tf, and keys it does not know go up to MovieClip. SetFastValue and GetFastValue take a token
 * together with a level, walk down the base chain one level per call, and at level zero switch on
 * these two tokens.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
    /// <summary>
    /// LotteryWheelReward is a class used by /DesignFilesLibrary/UI/LotteryWheel.fla.
    /// It represents the prize of a wheel item reward .
    /// </summary>
    public class LotteryWheelReward : MovieClip, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Token 1 in the fast-access map. It is set through SetFastValue, which casts the value to
        /// IconCurrencies.
        /// </summary>
        public IconCurrencies icon;
        /// <summary>
        /// Token 2 in the fast-access map.
        /// </summary>
        public Textfield tf;

        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region Constructors

        public LotteryWheelReward()
        {
        }

        #endregion Constructors

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level counts the steps still to go up the base chain. Only at zero do this class's
            // own tokens apply.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
            switch (token) {
            // A value of the wrong type makes the cast throw InvalidCastException, and the field
            // is left unchanged.
            case 1: this.icon = (IconCurrencies)value; break;
case 2: this.tf = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                // Only tokens 1 and 2 belong to this class, so any other token at level zero is an
                // error.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object ret;
            if (level != 0)
                ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
            switch (token) {
            case 1: ret = this.icon; break;
case 2: ret = this.tf; break;
                // Reached for any token other than 1 or 2 at level zero.
                default: throw new Ixtarex.Aspects.FastAccessException(token);
            }
            return ret;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int gbr(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The map is built lazily under the type lock, with the two field names as keys.
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(2) {[new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LotteryWheelReward", "icon")]  =  1, [new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.MovieClips.LotteryWheelReward", "tf")]  =  2};
            int i;
            // A found token gets the caller's level packed above bit 24. For example, looking up
            // tf at level 3 gives 2 | (3 << 24) = 50331650, and at level 0 it gives just 2. A miss
            // asks MovieClip with level + 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = MovieClip.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else i |= level << 24;
            return i;
        }

    }
}
