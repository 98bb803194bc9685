/*
 * Gives token-based access to the fourteen public children of this control: a header text field,
 * several plain text fields, an icon, two nested AccountConflictAccount controls, three buttons
 * and a movie clip. fwt turns a type-and-name key into a token, with the inheritance depth folded
 * into the upper bits. SetFastValue and GetFastValue take a token and depth and assign or return
 * the matching field, handing nonzero depths to the base class. The key table is static and is
 * built on the first lookup.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class AccountConflictPanel : Control, IFastAccess
    {
        public UITextField header;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textCharacters;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textCharactersAmount;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textLevel;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textLevelAmount;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textGoldAmount;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip iconSC;
        public Ixtarex.Engine.UI.Flash.Text.Textfield textBottom;
        /// <summary>
        /// panelLeft and panelRight hold whole AccountConflictAccount controls, each with its own
        /// token table. Tokens here reach only the reference to the nested control, not its
        /// children.
        /// </summary>
        public AccountConflictAccount panelLeft;
        public AccountConflictAccount panelRight;
        public UIButton btnConfirm;
        /// <summary>
        /// btnConfirmHold is typed UIButtonConfirm, while btnConfirm and btnClose are UIButton, and
        /// the casts in SetFastValue depend on that difference.
        /// </summary>
        public UIButtonConfirm btnConfirmHold;
        public UIButton btnClose;
        public Ixtarex.Engine.UI.Flash.Display.MovieClip panel;
        /// <summary>
        /// Shared by every instance; it stays null until fwt first runs.
        /// </summary>
        private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level counts how many classes up the chain the token lives. Each step forwards to
            // the base and subtracts one, so a level-2 call hands level 1 to the base.
            if (level != 0)
                base.__n93c51a8a61f0a7dde6eca4fe(token, level - 1, value);
            else
                switch (token)
                {
                    case 1: this.header = (UserInterface.Components.UITextField)value; break;
                    case 2: this.textCharacters = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 3: this.textCharactersAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 4: this.textLevel = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 5: this.textLevelAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 6: this.textGoldAmount = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    case 7: this.iconSC = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
                    case 8: this.textBottom = (Ixtarex.Engine.UI.Flash.Text.Textfield)value; break;
                    // The value must be an AccountConflictAccount or null; otherwise the cast
                    // throws InvalidCastException.
                    case 9: this.panelLeft = (UserInterface.MovieClips.AccountConflictAccount)value; break;
                    case 10: this.panelRight = (UserInterface.MovieClips.AccountConflictAccount)value; break;
                    case 11: this.btnConfirm = (UserInterface.Components.UIButton)value; break;
                    case 12: this.btnConfirmHold = (UserInterface.Components.UIButtonConfirm)value; break;
                    case 13: this.btnClose = (UserInterface.Components.UIButton)value; break;
                    case 14: this.panel = (Ixtarex.Engine.UI.Flash.Display.MovieClip)value; break;
                    // Unknown tokens at level 0 are not ignored: FastAccessException is raised
                    // with the token.
                    default: throw new FastAccessException(token);
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object obj;
            // Nonzero levels are read from the base with the level lowered by one, mirroring the
            // setter.
            if (level != 0)
                obj = base.__n7e112281d370f3d69a0cd4d1(token, level - 1);
            else
                switch (token)
                {
                    case 1: obj = (object)this.header; break;
                    case 2: obj = (object)this.textCharacters; break;
                    case 3: obj = (object)this.textCharactersAmount; break;
                    case 4: obj = (object)this.textLevel; break;
                    case 5: obj = (object)this.textLevelAmount; break;
                    case 6: obj = (object)this.textGoldAmount; break;
                    case 7: obj = (object)this.iconSC; break;
                    case 8: obj = (object)this.textBottom; break;
                    case 9: obj = (object)this.panelLeft; break;
                    case 10: obj = (object)this.panelRight; break;
                    case 11: obj = (object)this.btnConfirm; break;
                    case 12: obj = (object)this.btnConfirmHold; break;
                    case 13: obj = (object)this.btnClose; break;
                    case 14: obj = (object)this.panel; break;
                    default: throw new FastAccessException(token);
                }
            return obj;
        }

        /// <summary>
        /// The type-level lock keeps the lazy build below from running twice when several threads
        /// look up names at the same time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        new protected static int fwt(FastTokenKey fastTokenKey, int level)
        {
            if (UserInterface.MovieClips.AccountConflictPanel.__FastAccessMap == null)
            {
                const string typeKey = "[UserInterface.dll]UserInterface.MovieClips.AccountConflictPanel";
                // There are fourteen entries, so the initial capacity is 14. A duplicate name in
                // this initializer would make it throw ArgumentException, because it adds each
                // entry with Add.
                UserInterface.MovieClips.AccountConflictPanel.__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(14)
                {
                    { new FastTokenKey(typeKey, "header"), 1 },
                    { new FastTokenKey(typeKey, "textCharacters"), 2 },
                    { new FastTokenKey(typeKey, "textCharactersAmount"), 3 },
                    { new FastTokenKey(typeKey, "textLevel"), 4 },
                    { new FastTokenKey(typeKey, "textLevelAmount"), 5 },
                    { new FastTokenKey(typeKey, "textGoldAmount"), 6 },
                    { new FastTokenKey(typeKey, "iconSC"), 7 },
                    { new FastTokenKey(typeKey, "textBottom"), 8 },
                    { new FastTokenKey(typeKey, "panelLeft"), 9 },
                    { new FastTokenKey(typeKey, "panelRight"), 10 },
                    { new FastTokenKey(typeKey, "btnConfirm"), 11 },
                    { new FastTokenKey(typeKey, "btnConfirmHold"), 12 },
                    { new FastTokenKey(typeKey, "btnClose"), 13 },
                    { new FastTokenKey(typeKey, "panel"), 14 }
                };
            }
            int num;
            // A name this table lacks goes to Control's lookup with level + 1. A known name
            // returns its token with the level shifted into bits 24 and above; for example,
            // "btnClose" at level 1 gives 13 | (1 << 24) = 16777229.
            if (!UserInterface.MovieClips.AccountConflictPanel.__FastAccessMap.TryGetValue(fastTokenKey, out num))
                num = Control.__ne3d4c169e652bd281002979e(fastTokenKey, level + 1);
            else
                num |= level << 24;
            return num;
        }
    }
}
