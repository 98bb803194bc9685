/*
 * Shows a fixed character in its end pose with a localized title and description, and animates the
 * parts in and out while UI input is blocked. OnAddedToStage lays out, loads and groups the
 * display objects into four lists held in fields. The OK handler reuses those same lists for the
 * hide animation and pops the menu when it finishes.
 */
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using System.Collections.Generic;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    [FastAccess]
    public class AvailableActionPointReachedDynamic : UIMenu
    {
        public class Redirection : UserInterface.Redirections.Redirection
        {
            public readonly bool ShowPlayButton;

            public Redirection(bool showPlayButton)
            {
                ShowPlayButton = showPlayButton;
            }
        }

        public TemplateBg bg;
        public MovieClip render;
        public MovieClip iconStar;
        public Textfield textTitle;
        public Textfield textDesc;
        public UIButton btnOk;

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            // Input is blocked before any setup and unblocked only in the show animation's
            // completion callback, so taps cannot land mid-animation.
            FlashTools.DisableUiInput(true);

            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            Topbar.Instance.Show(true);
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER);

            // Only the title moves by the notch height, and this must happen before the centering
            // below uses its position.
            textTitle.Y += Root.topNotchSize;
            btnOk.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM, 228);

            // Centering render and textDesc needs the title and button already placed. iconStar is
            // then set 70 above render's centered Y, so this order matters.
            FlashTools.VerticalCenterDisplayObjects(new DisplayObject[] { render, textDesc }, textTitle, btnOk, 48f);

            iconStar.Y = render.Y - 70f;

            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.AvailableActionPointReachedDynamicTitle");
            textDesc.VAlign = TextFormatVAlign.TOP;
            textDesc.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.AvailableActionPointReachedDynamicDesc");
            btnOk.LabelID = "UI.OK";
            btnOk.TouchTap += BtnOk_TouchTap;

            var characterTable = Root.GetGlobalComponent<CharacterDataTable>();
            // The character is looked up by a fixed key and loaded synchronously, then forced into
            // the end pose.
            var character = characterTable.Characters["C_Mike"];
            var characterObject = FlashTools.LoadCharacter(render, character);
            characterObject.GetComponent<Game.Characters.Animators.CharacterAnimationController>().ForceAnimation("pose_end", 0f, true, 0, true, false);

            // The groupings live in fields so the hide animation moves the same objects. The OK
            // handler is attached above, so the lists exist before any tap.
            topObjects = new List<DisplayObject> { textTitle };
            bottomObjects = new List<DisplayObject> { render, iconStar, textDesc };
            buttonObjects = new List<DisplayObject> { btnOk };
            fadeObjects = new List<object> { bg.gameObject };

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () => {
                FlashTools.DisableUiInput(false);
            });
        }

        private void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            FlashTools.DisableUiInput(true);

            // Input stays blocked through the hide animation, and the callback re-enables it
            // before popping the menu.
            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () => {
                FlashTools.DisableUiInput(false);
                Root.Instance.MenuStack.Pop();
            });
        }

        private List<DisplayObject> topObjects;
        private List<DisplayObject> bottomObjects;
        private List<DisplayObject> buttonObjects;
        private List<object> fadeObjects;
    }
}
