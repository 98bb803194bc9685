/*
 * Maps the names of ten child controls (seven text fields, a button and two movie clips) to small
 * integer tokens, so callers can read or write those children by token instead of by name. fwu
 * turns a name key into a token and tags it with how many base-class steps were taken.
 * SetFastValue and GetFastValue take that token and level and either touch a field here or pass
 * the request to the base class. The lookup table is static, so all instances share it.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class AccountConflictAccount : Control, IFastAccess
    {
        /// <summary>
        /// Tokens 1 to 10 follow the order of these ten fields, and the same numbering appears in
        /// both switches and in fwu's table. Adding, removing or reordering a field means changing
        /// all three places together.
        /// </summary>
        public Ixtarex.Engine.UI.Flash.Text.Textfield textType;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textLevel;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textSCAmount;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textCharacters;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textCharactersAmount;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textLevelAmount;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textVersion;
        public UIButton btnSelect;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconTick;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip panel;
        /// <summary>
        /// Stays null until the first fwu call builds it, and is then reused by every instance for
        /// the rest of the process.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to an ancestor class, so the request goes to
            // the base with the level lowered by one. Only level 0 reaches this class's own
            // switch.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
                switch (token)
                {
                    // Each cast throws InvalidCastException if value has another type, while a
                    // null value is simply stored.
                    case 1: this.textType = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 2: this.textLevel = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 3: this.textSCAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 4: this.textCharacters = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 5: this.textCharactersAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 6: this.textLevelAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 7: this.textVersion = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 8: this.btnSelect = (UserInterface.Components.UIButton)value; break;
                    case 9: this.iconTick = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
                    case 10: this.panel = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
                    // At level 0, any token other than 1 to 10 raises FastAccessException.
                    default: throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object obj;
            // Same level rule as SetFastValue: each nonzero level is one step down the base chain.
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                switch (token)
                {
                    case 1: obj = (object)this.textType; break;
                    case 2: obj = (object)this.textLevel; break;
                    case 3: obj = (object)this.textSCAmount; break;
                    case 4: obj = (object)this.textCharacters; break;
                    case 5: obj = (object)this.textCharactersAmount; break;
                    case 6: obj = (object)this.textLevelAmount; break;
                    case 7: obj = (object)this.textVersion; break;
                    case 8: obj = (object)this.btnSelect; break;
                    case 9: obj = (object)this.iconTick; break;
                    case 10: obj = (object)this.panel; break;
                    default: throw new FastAccessException(token);
                }
            return obj;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so two first calls cannot both build
        /// the map or read it half built.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fwu(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.AccountConflictAccount.__FastAccessMap == null)
            {
                const string typeKey = "[UserInterface.dll]UserInterface.MovieClips.AccountConflictAccount";
                UserInterface.MovieClips.AccountConflictAccount.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(10)
                {
                    { new FastTokenKey(typeKey, "textType"), 1 },
                    { new FastTokenKey(typeKey, "textLevel"), 2 },
                    { new FastTokenKey(typeKey, "textSCAmount"), 3 },
                    { new FastTokenKey(typeKey, "textCharacters"), 4 },
                    { new FastTokenKey(typeKey, "textCharactersAmount"), 5 },
                    { new FastTokenKey(typeKey, "textLevelAmount"), 6 },
                    { new FastTokenKey(typeKey, "textVersion"), 7 },
                    { new FastTokenKey(typeKey, "btnSelect"), 8 },
                    { new FastTokenKey(typeKey, "iconTick"), 9 },
                    { new FastTokenKey(typeKey, "panel"), 10 }
                };
            }
            int num;
            // On a miss, Control's lookup is asked with level + 1, so the search goes on one step
            // further up the hierarchy. On a hit, the token stays in the low bits and the level is
            // placed from bit 24 up; for example, "panel" at level 2 gives 10 | (2 << 24) =
            // 33554442.
            if (!UserInterface.MovieClips.AccountConflictAccount.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
