/*
 * Exposes one float setting, CollideWithScale, through an integer-token get/set protocol.
 * GetFastToken turns a type-and-property key into a token, and GetFastValue or SetFastValue then
 * take that token with a level.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Scripts
{
    public class CollideWithScaleOverride : Component , IFastAccess
    {
        /// <summary>
        /// Built lazily on the first GetFastToken call and reused after that. It holds only the
        /// tokens this class owns.
        /// </summary>
        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
        
        public float CollideWithScale{get; set; }

        #region IFastAccess Implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to an ancestor type. The level drops by one
            // at each step up until it reaches 0.
            if (level != 0)
                base.SetFastValue(token, level - 1, value);
            else
                switch (token)
                {
                    case 1 /* Game.Scripts.CollideWithScaleOverride.CollideWithScale */:
                        CollideWithScale = (float)value;
                        break;

                    default:
                        throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValue(token, level - 1);
            else
                switch (token)
                {
                    case 1 /* Game.Scripts.CollideWithScaleOverride.CollideWithScale */:
                        return CollideWithScale;

                    default:
                        throw new FastAccessException(token);
                }
        }

        #endregion
        
        /// <summary>
        /// Keys this class does not own are passed to Component with level+1, one step further from
        /// the caller.
        /// </summary>
        protected new static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            lock (typeof(System.Collections.Generic.Dictionary<FastTokenKey, int>))
            {
                if (__FastAccessMap == null)
                    __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(1)
                    {
                        {new FastTokenKey("[Game.dll]Game.Scripts.CollideWithScaleOverride", "CollideWithScale"), 1}
                    };

                int token;

                if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                    token = Component.GetFastToken(fastTokenKey, level + 1);
                else
                    token |= level << 24;

                return token;
            }
        }
    }
}
