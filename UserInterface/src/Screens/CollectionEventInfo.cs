/*
 * Presents an info screen for a collection event: a progress bar seeded from the battle pass
 * provider, a localized title and a column of localized description lines stacked by their
 * measured heights. Layout and texts are rebuilt each time the screen is added to the stage. A
 * show animation then runs, and when it ends it hooks the close button and enables input. Closing
 * disables input, plays the hide animation and pops the menu stack.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine;
using UserInterface.Components;
using System;
using UserInterface.MovieClips;
using Game.SideProgress.BattlePass;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface.Screens
{
    [Serializable, FastAccess(FastAccessClassType.A1), FastAccessKeepGetSetConverter]
    public class CollectionEventInfo : UIMenu
    {
        public TemplateBg bg;

        public Textfield textTitle;
        public MovieClip arrow;
        public MovieClip reward;
        public MovieClip content;
        public CollectionEventProgressBar progressBar;
        public UIButton btnClose;

        private DisplayObject[] topObjects;
        private DisplayObject[] bottomObjects;
        private DisplayObject[] buttonObjects;
        private GameObject[] fadeObjects;

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.MIDDLE, 0.0f); 


            UserInterface.MovieClips.Topbar.Instance.Hide(true);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";


            BattlePassDataProvider battlePassProvider = Root.GetGlobalComponent<BattlePassDataProvider>();

            string rewardTag = battlePassProvider.ScoreIndicatorTag;
            // Without a score indicator tag no item is loaded into the bar's render, and the
            // descriptions get "Items." alone as their argument.
            if (!string.IsNullOrEmpty(rewardTag))
            {
                FlashTools.LoadItem(progressBar.render, rewardTag);
            }

            progressBar.tier.Label = battlePassProvider.GetBattlePassTierCount().ToString();
            progressBar.textProgress.HtmlText = "";
            // The fill starts at a fixed 0.7 with no progress text.
            progressBar.SetInitValue(0.7f);

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.CollectionEventInfoTitle");

            string gameName = "Items." + rewardTag;
            float baseY = 0.0f;

            for (int i = 0; i < 6; ++i)
            {
                Textfield textField = content.GetChildByName("textDesc_" + i) as Textfield;

                if (i > 0)
                {
                    textField.Y = baseY;

                    DisplayObject icon = content.GetChildByName("iconTick_" + i);

                    icon.Y = baseY + 58.0f;
                }

                textField.AntiSpillType = AntiSpillType.Truncation;
                textField.HtmlText = Root.Instance.Localization.FormatString("UI.CollectionEventInfoDesc_" + i, gameName);

                // Measured after the text is set, so the next line follows the wrapped height.
                baseY = textField.GetBounds(content).Bottom + 16.0f;
            }

            // The seventh line takes no item name argument and is placed after the loop's last
            // gap.
            Textfield lastTextField = content.GetChildByName("textDesc_6") as Textfield;

            lastTextField.Y = baseY;
            lastTextField.HtmlText = Root.Instance.Localization.FormatString("UI.CollectionEventInfoDesc_6");

            FlashTools.VerticalCenterDisplayObject(content, progressBar, btnClose);


            topObjects = new DisplayObject[] { textTitle, arrow, reward, progressBar };
            bottomObjects = new DisplayObject[] { content };
            buttonObjects = new DisplayObject[] { btnClose };
            fadeObjects = new GameObject[] { };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects,
                    fadeObjects, () =>
                    {
                        // Added only after the show animation, so taps during it do nothing.
                        btnClose.TouchTap += BtnClose_TouchTap; 

                        FlashTools.DisableUiInput(false, Name);
                    });
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput(true, Name);

            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects,
                    fadeObjects, () => { Root.Instance.MenuStack.Pop(); }); 
        }

        public override InteractiveObject BackKeyHandler
        {
            get => btnClose;
        }
    }
}
