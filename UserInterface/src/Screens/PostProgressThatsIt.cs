/*
 * Shows a full-screen screen with a darkened background, a localized title and description, a
 * loaded particle template holding a character mesh in a fixed animation, and a close button.
 * OnAddedToStage sets everything up and plays a show animation. It also fills three object groups
 * that the close handler reuses, so the hide animation moves the same objects back. Closing pops
 * this menu from the menu stack only after the hide animation ends, and the back key goes through
 * the same path.
 */
using System.Collections.Generic;
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    public class PostProgressThatsIt : UIMenu, IFastAccess
    {
        public TemplateBg bg;
        public MovieClip render;
        public Textfield textTitle;
        public Textfield textDesc;
        public UIButton btnClose;

        /// <summary>
        /// Set in OnAddedToStage and read again by BtnClose_TouchTap, so show and hide animate the
        /// same top, bottom and fade groups.
        /// </summary>
        private List<DisplayObject> topObjects;
        private List<DisplayObject> bottomObjects;
        private List<GameObject> fadeObjects;

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER);
            // Called directly so the render position and text layout are correct on first display,
            // not only after a later resize.
            OnResize(sender, e);

            Topbar.Instance.Hide(true);
            textTitle.HtmlText = Root.Instance.Localization.FormatString("UI.PostProgressThatsItTitle");
            textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.PostProgressThatsItDesc");

            btnClose.TouchTap += BtnClose_TouchTap;

            // The template loads asynchronously, so the character is attached under its named
            // child only after the show animation below may already have begun.
            FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/PostProgressLevelsComplete.tx")
                .ContinueWith((task) =>
                {
                    // Get character
                    var parent = task.Result.GetChildByName("root_mickey");

                    // Set character
                    CharacterDataTable charactersTable = Root.GetGlobalComponent<CharacterDataTable>();
                    CharacterData data = charactersTable.Characters["C_Mickey"];
                    var character = parent.AddGameObjectFromFile(data.Mesh);
                    
                    // Set animation
                    CharacterAnimationController characterAnimationController = character.GetComponent<CharacterAnimationController>();
                    characterAnimationController.ForceAnimation("map_sleep_sunbed");
                });

            topObjects = new List<DisplayObject>() {
                textTitle,
                render
            };

            bottomObjects = new List<DisplayObject>() {
                textDesc,
                btnClose
            };

            fadeObjects = new List<GameObject>() {
                bg.gameObject,
            };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, null, fadeObjects);
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);

            // Places the render at half the viewport height; a 1080-high viewport gives Y = 540.
            render.Y = Root.Instance.LocalViewport.Height * 0.5f;

            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnClose);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The screen is popped from the callback, so it stays on the stack until the hide
            // animation completes.
            FlashTools.StartHideAnimation(topObjects, bottomObjects, () =>
            {
                Root.Instance.MenuStack.Pop();
            }, fadeObjects);
        }

        /// <summary>
        /// Routes the back key to the close button, giving the same hide-then-pop behaviour.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
