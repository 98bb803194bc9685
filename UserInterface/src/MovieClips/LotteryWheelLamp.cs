/*
 * A movie clip for a lamp whose playback halts at its final frame. The constructor wires a stop
 * script onto that frame, and the IFastAccess members add no fields, forwarding every access and
 * key lookup up to MovieClip.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.MovieClips
{
    /// <summary>
    /// LotteryWheelLamp is a class used by /DesignFilesLibrary/UI/LotteryWheel.fla.
    /// It represents a lamp of the lottery wheel that stops on its last frame.
    /// </summary>
    public class LotteryWheelLamp : MovieClip, Ixtarex.Aspects.IFastAccess
    {
        /// <summary>
        /// Created empty by gbs and never filled, so its lookups never succeed.
        /// </summary>
        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

        #region Constructors

        public LotteryWheelLamp()
        {
            // Registered during construction, so from the first Play the clip halts at the last
            // frame instead of looping. With 20 frames the script sits on frame 19, since frames
            // count from zero here.
            AddFrameScript(TotalFrames - 1, StopScript);
        }

        #endregion Constructors

        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Hands the write to the base with level lowered by one. A level-zero write is
            // dropped, as there is no field to set.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else {
                int i = token;
            }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            int i;
            // Returns null at level zero, because ret keeps its default.
            object ret = default;
            if (level != 0)
                ret =  base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                i = token;
            return ret;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so creating the map and reading it
        /// are serialized. Every key misses and is resolved by MovieClip's lookup with level + 1.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int gbs(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
            int i;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i)) i = MovieClip.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else i |= level << 24;
            return i;
        }

    }
}
