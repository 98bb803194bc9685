/*
 * Shows a full-screen info menu for a ten-level challenge event. When added to the stage, it
 * centers itself, sets a darkening background and fills the title and two text blocks with
 * localized strings. It then plays a show animation over the top, bottom, button and fade groups.
 * The close button is wired only after that animation finishes; a tap plays the hide animation
 * over the same groups and then removes the menu from the menu stack.
 */
using System;
using System.Collections.Generic;
using Game.SocialEvents.ConcreteEvents.TenLevelChallengeEvent;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens
{
    [Fast]
    public class TenLevelChallengeEventInfo : UIMenu
    {
        [Fast] public TemplateBg bg;
        [Fast] public Textfield textTitle;
        [Fast] public MovieClip top;
        [Fast] public MovieClip bottom;
        [Fast] public UIButton btnClose;

        [Fast] private readonly TenLevelChallengeEvent tenLevelChallengeEvent;

        private DisplayObject[] topObjects = null;
        private DisplayObject[] bottomObjects = null;
        private DisplayObject[] buttonObjects = null;
        private object[] fadeObjects = null;

        public TenLevelChallengeEventInfo(TenLevelChallengeEvent tenLevelChallengeEvent)
        {
            this.tenLevelChallengeEvent = tenLevelChallengeEvent;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            Anchor(HorizontalAnchor.CENTER);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            // These casts use "as", so a missing child named textTop or textBottom gives null, and
            // the next line throws.
            var topText = top.GetChildByName("textTop") as Textfield;
            var bottomText = bottom.GetChildByName("textBottom") as Textfield;

            topText.AntiSpillType = textTitle.AntiSpillType = bottomText.AntiSpillType = AntiSpillType.Shadow;
            textTitle.HtmlText = Root.Instance.Localization.FormatString((string)tenLevelChallengeEvent.Title);
            topText.HtmlText = Root.Instance.Localization.FormatString("UI.TenLevelChallengeEventInfoTop");
            bottomText.HtmlText = Root.Instance.Localization.FormatString("UI.TenLevelChallengeEventInfoBottom");

            // The groups are kept in fields because BtnClose_TouchTap passes the same arrays to
            // the hide animation; they stay null until the menu reaches the stage.
            topObjects = new DisplayObject[] { textTitle, top };
            bottomObjects = new DisplayObject[] { bottom };
            buttonObjects = new DisplayObject[] { btnClose };
            fadeObjects = new object[] { bg.gameObject };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects,
                () =>
                {
                    // Subscribing only in the completion callback keeps a tap from starting the
                    // hide while the show animation is still running.
                    btnClose.TouchTap += BtnClose_TouchTap;
                    FlashTools.DisableUiInput(false, Name);
                });
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribing first stops repeated taps during the hide animation from starting a
            // second hide and a second Remove.
            btnClose.TouchTap -= BtnClose_TouchTap;
            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects,
                () => Root.Instance.MenuStack.Remove(this));
        }

        /// <summary>
        /// The back key resolves to the close button, so it follows the same close path as a tap.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
