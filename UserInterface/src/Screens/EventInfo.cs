/*
 * Shows a full-screen event info panel with a title, one text and character block above the
 * viewport's vertical centre, and another block below it. On being added to the stage it places
 * these blocks relative to the centre and fills the three localized texts. It loads the character
 * of the battle pass free featured reward into the top block's "render" child and poses it in a
 * neutral clip before playing the show animation. Closing plays the matching hide animation and
 * pops the menu only when that animation completes. The fast-access members read and write fields
 * by numeric token.
 */
#pragma warning disable 1591, 618, 108, 109
using Game.Characters.Animators;
using Game.DataTables;
using Game.SideProgress.BattlePass;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using System.Collections.Generic;

namespace UserInterface.Screens
{
    public class EventInfo : UIMenu, IFastAccess
    {
        public UIButton btnClose;

        public TemplateBg bg;

        public Textfield textTitle;

        public Textfield textTop;

        public Textfield textBottom;

        public MovieClip top;

        public MovieClip bottom;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// The back key is routed to the close button.
        /// </summary>
        public override InteractiveObject BackKeyHandler
        {
            get => btnClose;
        }

        protected override void OnAddedToStage(object sender, global::System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);
            Anchor(HorizontalAnchor.CENTER, 0f);
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            // textTop ends 16 units above the centre and top starts 16 below textTop's Y; with a
            // 1920-high viewport and a 100-high textTop, textTop.Y is 844 and top.Y is 860.
            textTop.Y = Root.Instance.LocalViewport.Height / 2f - textTop.Height - 16f;
            top.Y = textTop.Y + 16f;
            // bottom starts its own height plus 64 below the centre, so with a 200-high clip it
            // sits at 1224 on a 1920 viewport, and textBottom sits 32 lower at 1256.
            bottom.Y = Root.Instance.LocalViewport.Height / 2f + bottom.Height + 64f;
            textBottom.Y = bottom.Y + 32f;
            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.EventInfoTitle", new object[0]);
            textTop.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.EventInfoTop", new object[0]);
            textBottom.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.EventInfoBottom", new object[0]);
            // Yields null if the top block has no "render" child or that child is not a MovieClip.
            MovieClip mc = top.GetChildByName("render") as MovieClip;
            CharacterDataTable characterTable = Root.GetGlobalComponent<CharacterDataTable>();
            // The reward id of the free featured battle pass reward is used as the key into the
            // character table.
            string id = Root.GetGlobalComponent<BattlePassDataProvider>().FreeFeaturedReward.Reward.Id;
            CharacterData data = characterTable.Characters[id];
            GameObject characterGameObject = FlashTools.LoadCharacter(mc, data, false, null);
            // The null-conditional skips the pose when the loaded object has no animation
            // controller.
            characterGameObject.GetComponent<CharacterAnimationController>()?.DisableAnimatorWithClip("pose_neutral", 0f);
            characterGameObject.ChangeRimLightTexture("Textures/Characters/rimlight.tga", "Textures/Characters/rimlight_2.tga");
            btnClose.TouchTap += BtnClose_TouchTap;
            StartShowAnimation();
        }

        /// <summary>
        /// Passes the two groups of elements, above and below the centre, which the hide animation
        /// in BtnClose_TouchTap reuses in the same order.
        /// </summary>
        private void StartShowAnimation() => FlashTools.StartShowAnimation(new DisplayObject[3] { textTitle, top, textTop }, new DisplayObject[3] { bottom, textBottom, btnClose }, null, null, null);


        /// <summary>
        /// The pop happens in the completion callback, so the screen stays on the stack until the
        /// hide animation ends.
        /// </summary>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent) => FlashTools.StartHideAnimation(new DisplayObject[3] { textTitle, top, textTop }, new DisplayObject[3] { bottom, textBottom, btnClose }, () => Root.Instance.MenuStack.Pop(), null, null);

        // Fast access helpers

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level sends the call to the base class with the level reduced by one.
            if (level != 0) { base.SFV(token, level - 1, value); return; }
            switch (token)
            {
                // BackKeyHandler is read-only, so a write to its token is ignored.
                case 8 /*BackKeyHandler*/: break;
                case 1 /*btnClose*/: btnClose = (UIButton)value; break;
                case 2 /*bg*/: bg = (TemplateBg)value; break;
                case 3 /*textTitle*/: textTitle = (Textfield)value; break;
                case 4 /*textTop*/: textTop = (Textfield)value; break;
                case 5 /*textBottom*/: textBottom = (Textfield)value; break;
                case 6 /*top*/: top = (MovieClip)value; break;
                case 7 /*bottom*/: bottom = (MovieClip)value; break;
                // Any unlisted token at level 0 throws.
                default: throw new FastAccessException(token);
            }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GFV(token, level - 1);
            switch (token)
            {
                case 1 /*btnClose*/: return btnClose;
                case 2 /*bg*/: return bg;
                case 3 /*textTitle*/: return textTitle;
                case 4 /*textTop*/: return textTop;
                case 5 /*textBottom*/: return textBottom;
                case 6 /*top*/: return top;
                case 7 /*bottom*/: return bottom;
                case 8 /*BackKeyHandler*/: return BackKeyHandler;
                default: throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Locks on the type, so the static map is built only once even when called from several
        /// threads.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int GetTokenIndex(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap is null) __FastAccessMap = new Dictionary<FastTokenKey, int>
            {
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "btnClose")] = 1,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "bg")] = 2,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "textTitle")] = 3 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "textTop")] = 4 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "textBottom")] = 5 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "top")] = 6 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "bottom")] = 7 ,
                [new FastTokenKey("[UserInterface.dll]UserInterface.Screens.EventInfo", "BackKeyHandler")] = 8
            };
            // A match returns the token with the level in bits 24 and up. A miss asks UIMenu with
            // the level raised by one, which matches the level decrement in SetFastValue and
            // GetFastValue.
            return __FastAccessMap.TryGetValue(fastTokenKey, out var value) ? (value | (level << 24)) : UIMenu.GetTokenIndex(fastTokenKey, level + 1);
        }
    }

}
