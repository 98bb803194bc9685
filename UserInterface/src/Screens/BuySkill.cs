/*
 * A paused, pop-up screen that offers one character's skill charge for sale. The constructor
 * stores the character and wires both buttons. When the screen is added to the stage, it fills in
 * the localized texts and icon from the character's skill data and the price from the
 * CharacterManager's skill charge item. Buying and closing both play the same hide animation,
 * which pops the screen off the menu stack when it finishes.
 */
using System;
using System.Collections.Generic;
using Game.Characters;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class BuySkill : UIMenu
    {
        public TemplateBg bg;
        public Textfield textTitle;
        public Textfield textName;
        public Textfield textDesc;
        public Textfield textLongDesc;
        public Textfield textInstantly;
        public UIButtonBuy btnBuy;
        public UIButton btnClose;
        public MovieClip iconSkill;
        public TopbarSlotSC topbarSC;

        /// <summary>
        /// Set in the constructor; its SkillId and UI_SkillType choose the texts and the icon
        /// frame.
        /// </summary>
        Character character;
        /// <summary>
        /// Null until OnAddedToStage fetches it, so the price cannot be shown before the screen is
        /// on stage.
        /// </summary>
        CharacterManager characterManager;
        public override bool PausesGame {
            get {
                return true;
            }
        }
        public BuySkill(Character character)
        {
            IsKeepingBelowVisible = true;

            this.character = character;

            btnClose.TouchTap += BtnClose_TouchTap;
            // The lambda captures the constructor's character and forwards it; being anonymous, it
            // cannot be removed with -= later.
            btnBuy.TouchTap += (object sender, TouchEventArgs args) => BtnBuy_TouchTap(sender, args, character);

            // Pivots are centred from each field's size at construction time, so later changes in
            // text size do not move them.
            textDesc.Pivot = new Ixtarex.Engine.Vector2(textDesc.Width / 2, textDesc.Height / 2);
            textName.Pivot = new Ixtarex.Engine.Vector2(textName.Width / 2, textName.Height / 2);
            textTitle.Pivot = new Ixtarex.Engine.Vector2(textTitle.Width / 2, textTitle.Height / 2);
            textLongDesc.Pivot = new Ixtarex.Engine.Vector2(textLongDesc.Width / 2, textLongDesc.Height / 2);
            textInstantly.Pivot = new Ixtarex.Engine.Vector2(textInstantly.Width / 2, textInstantly.Height / 2);
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            bg.BgTemplateName = "Templates/BGRadial/BgPurchasePowerup.tx";

            // Keys are built from the skill id: an id of "Dash" reads "Skills.Dash" for the name
            // and "Skills.Dash_desc" for the description.
            textName.HtmlText = Root.Instance.Localization.FormatString("Skills." + character.Data.SkillId);
            textDesc.HtmlText = Root.Instance.Localization.FormatString("Skills." + character.Data.SkillId + "_desc");
            textDesc.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.BuySkillTitle");
            textInstantly.HtmlText = Root.Instance.Localization.FormatString("UI.BuySkillFillInstantly");
            textLongDesc.Visible = false;
            iconSkill.GotoAndStop(character.Data.UI_SkillType);
            characterManager = Root.GetGlobalComponent<CharacterManager>();

            // The label text comes from the "UI.Charge" localization key.
            btnBuy.SetPrice(characterManager.GetSkillChargeItem().Price, Root.Instance.Localization.FormatString("UI.Charge"));
            btnClose.Anchor(VerticalAnchor.TOP, Root.CloseButtonDistance);
            HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT;
            // Drops the top bar below any screen notch, e.g. a notch of 44 puts it at Y 76.
            topbarSC.Y = 32 + Root.topNotchSize;
        }

        void BtnBuy_TouchTap(object sender, TouchEventArgs touchEvent, Character character)
        {
            // Buy leads to the same hide-and-pop sequence as closing.
            StartHideAnimation();
        }

        void StartHideAnimation()
        {
            // When the hide animation ends, the callback pops this screen off the menu stack.
            FlashTools.StartHideAnimation(new List<DisplayObject>() { topbarSC, textTitle, iconSkill, textName, textDesc },
                    new List<DisplayObject>() { textInstantly, btnBuy, textLongDesc, btnClose },
                    () => Root.Instance.MenuStack.Pop(), null, null);
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        private void Close()
        {
            // Detaching first means a second close tap cannot start another hide and pop the stack
            // twice.
            btnClose.TouchTap -= BtnClose_TouchTap;
            StartHideAnimation();
        }

        public override void OnFocusIn(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnFocusIn(actionArgs);
            // Runs on every focus, so the top bar stays hidden while this screen is on top.
            Topbar.Instance.Hide(false);
        }

        public override InteractiveObject BackKeyHandler
        {
            get
            {
                // The back key is routed to the close button.
                return btnClose;
            }
        }
    }
}
