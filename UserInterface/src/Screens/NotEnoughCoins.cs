/*
 * A modal notice that the player lacks coins, which offers a shop button and a skip button and
 * reports the choice through the TaskCompletionSource passed to the constructor. When the screen
 * reaches the stage it fills in its localized text, wires both buttons and blocks UI input until
 * the show animation finishes. Either button runs Close, which blocks input again, plays the hide
 * animation and then pops the menu stack. Leaving the stage completes the task with true only if
 * the shop button was tapped.
 */
using System;
using System.Threading.Tasks;
using System.Threading.Tasks;
using Game.Characters;
using Game.Components;
using Game.DataTables;
using Ixtarex;
using Ixtarex.Collections;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Newtonsoft.Json;
using UserInterface.Components;
using UserInterface.MovieClips;

#pragma warning disable CS0108

namespace UserInterface.Screens
{
    public class NotEnoughCoins : UIMenu
    {
        /// <summary>
        /// Stays false unless the shop button is tapped. It is read only when the screen leaves the
        /// stage.
        /// </summary>
        private bool resultValue = false;

        private TaskCompletionSource<bool> result;

        public TemplateBg bg;
        public MovieClip bgPanel;
        public MovieClip godray;
        public MovieClip coinPack;
        public UITextField header;
        public Textfield textDesc;
        public UIButton btnShop;
        public UIButton btnClose;

        public NotEnoughCoins(TaskCompletionSource<bool> result)
        {
            this.result = result;
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.HCENTER);

            header.Label = Root.Instance.Localization.FormatString("UI.NotEnoughCoinsTitle");
            textDesc.AntiSpillType = AntiSpillType.LEFTAFTERSPACE;
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.NotEnoughCoinsDesc");

            btnShop.LabelID = "UI.MainMenu_Shop";
            btnClose.LabelID = "UI.Skip";

            btnShop.TouchTap += BtnShop_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            // Input stays blocked until the show animation's completion callback unblocks it.
            FlashTools.DisableUiInput();

            btnShop.Anchor(VerticalAnchor.BOTTOM, 60.0f + 168.0f);

            StartShowAnimation();
        }

        protected override void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            // TrySetResult completes the caller's task however the screen was removed, and it does
            // not throw if the task is already complete.
            result.TrySetResult(resultValue);
        }

        private void StartShowAnimation()
        {
            FlashTools.StartShowAnimation(new DisplayObject[] { header, bgPanel, coinPack, godray }, new DisplayObject[] { textDesc, btnShop, btnClose }, () =>
            {
                FlashTools.DisableUiInput(false);
            });
        }

        private void Close()
        {
            FlashTools.DisableUiInput();
            // Blocking input here stops a second tap from starting another close during the hide
            // animation. The menu is popped only once the animation ends.
            FlashTools.StartHideAnimation(new DisplayObject[] { header, bgPanel, coinPack, godray }, new DisplayObject[] { textDesc, btnShop, btnClose }, () =>
            {
                Root.Instance.MenuStack.Pop();
                FlashTools.DisableUiInput(false);
            });
        }

        /// <summary>
        /// The back key goes to the close button, so the result stays false.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;

        private void BtnShop_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // This is set before Close so the value is in place when removal from the stage
            // completes the task.
            resultValue = true;
            Close();
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }
    }
}
