/*
 * Declares three background panel clip types, each derived from BgPanel, that add no fields of
 * their own but still take part in the token-based field access chain. A caller gets a token from
 * GetFastToken, and because each class's map starts empty, every key is passed to
 * BgPanel.GetFastToken with the level raised by one. GetFastValue and SetFastValue walk back down
 * the chain: a nonzero level is decremented and handed to the base class's stack accessor. Level
 * zero has no members here and always throws FastAccessException.
 */
#pragma warning disable 1591

namespace UserInterface.MovieClips
{
    using Ixtarex.Aspects;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    
    /// <summary>MovieClip BgPanelMedium</summary>
    public class BgPanelMedium
        : BgPanel
        , IFastAccess
    {
        
        /// <summary>
        /// Key-to-token map for members declared on this class. It is created lazily with capacity
        /// 0 and never filled, so every lookup on it misses.
        /// </summary>
        private static Dictionary<FastTokenKey, int /* token */> __FastAccessMap;
        
        /// <summary>MovieManager constructor</summary>
        public BgPanelMedium():
            base()
        {
        }
        
        /// <summary>
        /// Level zero means the member lives on this class itself. Any higher level is passed to
        /// the base class with one step removed.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // No member belongs to this class, so a level-zero request has no case to match and
            // always falls through to the throw.
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                base.StackSetFastValue( token, --level, value);
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                return base.StackGetFastValue( token, --level);
        }
        
        /// <summary>
        /// Synchronized on a static method locks on the type, so the lazy creation below and the
        /// lookup run for one caller at a time per class.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
            
            int token;
            // On a miss the key is resolved one class up, with level+1 recording the extra step.
            // On a hit the level is stored in bits 24 and up: for example, token 3 found at level
            // 2 gives 3 | (2 << 24) = 33554435.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = BgPanel.GetFastToken(fastTokenKey, level+1);
            else token |= level << 24;
            return token;
        }
    }
    
    /// <summary>MovieClip BgPanelSmall</summary>
    public class BgPanelSmall
        : BgPanel
        , IFastAccess
    {
        
        /// <summary>
        /// Same empty map as BgPanelMedium, so every key resolves through BgPanel.
        /// </summary>
        private static Dictionary<FastTokenKey, int /* token */> __FastAccessMap;
        
        /// <summary>MovieManager constructor</summary>
        public BgPanelSmall():
            base()
        {
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // No members at level zero, so the request falls through to the throw.
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                base.StackSetFastValue( token, --level, value);
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                return base.StackGetFastValue( token, --level);
        }
        
        /// <summary>
        /// Locks on the type for the lazy creation and lookup.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
            
            int token;
            // Always a miss here, so the key goes to BgPanel with the level raised by one.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = BgPanel.GetFastToken(fastTokenKey, level+1);
            else token |= level << 24;
            return token;
        }
    }
    
    /// <summary>MovieClip BgOffersPanel</summary>
    public class BgOffersPanel
        : BgPanel
        , IFastAccess
    {
        
        /// <summary>
        /// Same empty map as the other two panels, so every key resolves through BgPanel.
        /// </summary>
        private static Dictionary<FastTokenKey, int /* token */> __FastAccessMap;
        
        /// <summary>MovieManager constructor</summary>
        public BgOffersPanel():
            base()
        {
        }
        
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // No members at level zero; nonzero levels are decremented and passed to the base
            // class.
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                base.StackSetFastValue( token, --level, value);
        }
        
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level==0)
                switch (token)
                {
                default: throw new FastAccessException(token);
                }
            else 
                return base.StackGetFastValue( token, --level);
        }
        
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
            
            int token;
            // Always a miss here, so the key is resolved by BgPanel at level+1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = BgPanel.GetFastToken(fastTokenKey, level+1);
            else token |= level << 24;
            return token;
        }
    }
}
#pragma warning restore 1591
