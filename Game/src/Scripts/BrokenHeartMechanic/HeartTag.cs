/*
 * Gives objects a component with no fields; its fast access owns no tokens, so level-zero reads
 * return null and writes are dropped.
 */
namespace Game.Scripts.BrokenHeartMechanic
{
    using System.Collections.Generic;
    using Game.Components;
    using Ixtarex.Engine;

    /// <summary>
    /// Marker component without state; its fast access only forwards nonzero levels to the base
    /// class.
    /// </summary>
    public class HeartTag : Ixtarex.Engine.Component, Ixtarex.Aspects.IFastAccess
    {
        void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // At level zero there is no token to set, so the value is dropped rather than raising
            // the exception other classes throw for unknown tokens.
            if (level != 0) { base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value); return; }
        }

        object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            object result = null;
            // At level zero the null from the initializer is returned instead of throwing.
            if (level != 0) { result = base.__n7e112281d370f3d69a0cd4d1(token, level - 1); }
            return result;
        }

        /// <summary>
        /// The empty map sends every lookup to Component with level+1.
        /// </summary>
        protected static int equ(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(Game.Scripts.BrokenHeartMechanic.HeartTag))
                if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(0);
            int result;
            // With an empty map the lookup always fails, so a call at level 0 reaches Component at
            // level 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result)) result = Ixtarex.Engine.Component.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1); else result |= (level << 24);
            return result;
        }

        private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
    }
}
