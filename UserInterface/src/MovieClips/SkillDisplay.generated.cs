/*
 * Declares two text-field controls with no fields of their own, so their fast-access members only
 * forward to UITextField. Nonzero levels go to the base class with the level reduced by one. At
 * level 0, a get returns null and a set ignores the value. Token lookup falls through to
 * UITextField because the map is empty.
 */
using System.Collections.Generic;
using Game;
using Game.BoardEffects;
using Game.Characters;
using Game.Characters.Animators;
using Game.Components;
using Game.Scripts;
using Game.Scripts.CharacterSkills;
using Game.Scripts.Events;
using Game.Scripts.Stages;
using Game.Tracking;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.Screens;
using UserInterface.Utils;

namespace UserInterface.MovieClips {
    public class IngameSkillReadyText: UITextField, IFastAccess {
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Unlike SkillDisplay, an unknown token at level 0 is ignored rather than throwing.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if(level != 0)
                base.SetInheritedFastValue(token, level - 1, value);
            else
                switch(token) {
                default: return;
            }
        }
    
        /// <summary>
        /// Returns null for every token at level 0, since the class holds no fields to expose.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level) {
            return (level != 0) ? base.GetInheritedFastValue(token, level - 1) : (token) switch {
                _ => null,
            };
        }
    
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetIngameSkillReadyTextFastToken(FastTokenKey fastTokenKey, int level) {
            // The map stays empty, so TryGetValue fails every time and the level-shift branch
            // never runs.
            if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
            if(!__FastAccessMap.TryGetValue(fastTokenKey, out var token)) token = UITextField.GetUITextFieldFastToken(fastTokenKey, level + 1); else token |= level << 24;
            return token;
        }
    }

    public class IngameHUDSkillButtonOriginalAnim: UITextField, IFastAccess {
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Same forwarding as IngameSkillReadyText: only nonzero levels reach the base class, and
        /// level 0 values are dropped.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value) {
            if(level != 0)
                base.SetInheritedFastValue(token, level - 1, value);
            else
                switch(token) {
                default: return;
            }
        }
    
        object IFastAccess.GetFastValue(int token, int level) {
            return (level != 0) ? base.GetInheritedFastValue(token, level - 1) : (token) switch {
                _ => null,
            };
        }
    
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetIngameHUDSkillButtonOriginalAnimFastToken(FastTokenKey fastTokenKey, int level) {
            // With an empty map, every name resolves through UITextField one level higher.
            if(__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(0);
            if(!__FastAccessMap.TryGetValue(fastTokenKey, out var token)) token = UITextField.GetUITextFieldFastToken(fastTokenKey, level + 1); else token |= level << 24;
            return token;
        }
    }
}
