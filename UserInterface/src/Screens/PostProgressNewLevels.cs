/*
 * Shows a full-screen "new levels" notice over a darkened background, with the top bar hidden and
 * a picture loaded into the render clip. OnAddedToStage sets the layout, texts and tap handlers,
 * and fills three object lists: title and picture animate from the top, the description and
 * buttons from the bottom, and the background fades. The close handler reuses those same lists for
 * the matching hide animation, then pops the menu stack. Play redirects to the level intro
 * instead.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using System;
using System.Collections.Generic;
using FlashText = Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace UserInterface.Screens
{
    public class PostProgressNewLevels : UIMenu, IFastAccess
    {
        public TemplateBg bg;
        public FlashText.Textfield textTitle;
        public FlashText.Textfield textDesc;
        public MovieClip render;
        public UIButton btnPlay;
        public UIButton btnClose;

        List<DisplayObject> topObjects;
        List<DisplayObject> bottomObjects;
        List<Ixtarex.Engine.GameObject> fadeObjects;
        bool closing;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center, 0);
            btnPlay.Anchor(VerticalAnchor.Bottom, 228f);

            // Lay out once here so the description, picture and play button are centered before
            // the show animation reads their positions.
            OnResize(sender, e);

            MovieClips.Topbar.Instance.Hide(true);

            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.PostProgressNewLevelsTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.PostProgressNewLevelsDesc");
            btnPlay.LabelID = "UI.Play";

            btnPlay.TouchTap += BtnPlay_TouchTap;
            btnClose.TouchTap += BtnClose_TouchTap;

            // The image load is not awaited, so the screen and its animation start while the
            // picture is still arriving.
            MoreAsync.FireAndForgetTask(FlashTools.LoadPhotoAsync("Menus/images/PostProgressNewLevels.png", render));

            topObjects = new List<DisplayObject>() { textTitle, render };
            bottomObjects = new List<DisplayObject>() { textDesc, btnPlay, btnClose };
            fadeObjects = new List<Ixtarex.Engine.GameObject>() { bg.gameObject };
            // Reset the guard each time the screen is added to stage, so it can be closed once per
            // showing.
            closing = false;

            FlashTools.StartShowAnimation(topObjects, bottomObjects, null, fadeObjects);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnPlay);
        }

        void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // A second tap during the hide animation would start another animation and pop the
            // stack a second time.
            if (closing)
                return;
            closing = true;
            FlashTools.StartHideAnimation(
                topObjects, bottomObjects,
                () => {
                    ((ViewsStack<Menu>)Root.Instance.MenuStack).Pop();
                },
                fadeObjects, null);
        }

        void BtnPlay_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Redirect(new LevelIntro.Redirection());
        }
        /// <summary>
        /// The back key targets the close button, so back navigation uses the same guarded close
        /// path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => this.btnClose;
    }
}
