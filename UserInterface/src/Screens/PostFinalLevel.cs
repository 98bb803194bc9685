/*
 * Shows the end-of-content screen. When added to the stage, it sets the localized title and
 * description and hides the top bar. It also loads three fixed characters into the render_0 to
 * render_2 clips, leaves them in a happy pose, starts confetti and re-enables UI input. The close
 * button, which also handles the back key, unhooks itself and pops the menu stack.
 */
using System;
using Game;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    [FastAccess(Factory = Fctr.Uf)]
    public class PostFinalLevel : UIMenu
    {
        public TemplateBg   bg;
        public Textfield    textTitle;
        public Textfield    textDesc;
        public UIButton     btnClose;
        public MovieClip    render_0;
        public MovieClip    render_1;
        public MovieClip    render_2;
        public MovieClip    fx;

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            base.OnAddedToStage(sender, e);
            Anchor(HorizontalAnchor.Center);
            btnClose.Anchor(VerticalAnchor.Bottom, 228);
            Topbar.Instance.Hide(true);// clear the shown resource from Topbar mc

            textTitle.AntiSpillType = textDesc.AntiSpillType = AntiSpillType.Auto;
            textTitle.HtmlText      = Root.Instance.Localization.FormatString((LocId)"UI.EndOfContentTitle");
            textDesc.HtmlText       = Root.Instance.Localization.FormatString((LocId)"UI.EndOfContentDesc");
            btnClose.LabelID        = "UI.Check";
            // Called directly so the description is centered between the middle render and the
            // close button once the new text is in place.
            OnResize(sender, e);

            string[] characterIds = { "C_Alien", "C_BuzzLightyear", "C_Rex" };
            var characters = Root.GetGlobalComponent<CharacterDataTable>();
            // Index i pairs each id with the render_i clip found by name, so the id array and the
            // render fields must match in count and order.
            for(int i = 0; i < characterIds.Length; ++i)
            {
                CharacterData data          = characters.Characters[characterIds[i]];
                MovieClip  mc               = GetChildByName("render_" + i) as MovieClip;
                FlashTools.LoadCharacterAsyncAndContinueWith(mc, data, false, null, (GameObject go, bool isPlaceholder) => 
                {
                    // Runs once the model has loaded, disabling its animator with the pose_happy
                    // clip.
                    go.GetComponent<Game.Characters.Animators.CharacterAnimationController>().DisableAnimatorWithClip("pose_happy");
                });
            }
            FlashTools.LoadTemplateAsync(fx, "Templates/UIParticles/Confetti.tx").FireAndForgetTask();

            btnClose.TouchTap       += BtnClose_TouchTap; 

            FlashTools.DisableUiInput(false);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            // Centers textDesc vertically between render_1 and btnClose, and runs again on every
            // resize.
            FlashTools.VerticalCenterDisplayObject(textDesc, render_1, btnClose);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            btnClose.TouchTap       -= BtnClose_TouchTap; // could reopen it this will bring multiple popups
            Root.Instance.MenuStack.Pop();
        }

        
        public override InteractiveObject BackKeyHandler => btnClose;
    }
}
