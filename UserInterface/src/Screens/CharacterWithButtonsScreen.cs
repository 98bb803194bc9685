/*
 * Shows a modal screen with a localized title, an HTML description, a character rendered into a
 * clip and up to two buttons. The constructor fills the texts and wires the caller's handlers.
 * Adding the screen to the stage blocks input, starts the character load without awaiting it and
 * plays the show animation, whose callback re-enables input and hooks the OK handler. Tapping OK
 * hides the screen and removes it from the menu stack. Leaving the stage cancels any load still
 * running through the shared token source.
 */
using Game;
using Game.Characters.Animators;
using Game.DataTables;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;

namespace UserInterface.Screens
{
    [Serializable, FastAccess(FastAccessClassType.A1), FastAccessKeepGetSetConverter]
    public class CharacterWithButtonsScreen : UIMenu
    {
        public TemplateBg bg;

        public Textfield textTitle;
        public Textfield textDesc;
        public MovieClip render;
        public UIButton btnOk;
        public UIButton btnClose;

        /// <summary>
        /// Created anew on each stage add and cancelled on removal, so a character load still in
        /// flight stops when the screen leaves.
        /// </summary>
        private CancellationTokenSource cts;
        private TweenCancellationToken tcts;

        private DisplayObject[] topObjects;
        private DisplayObject[] bottomObjects;
        private DisplayObject[] buttonObjects;
        private List<object> fadeObjects;
        private string characterId;

        public CharacterWithButtonsScreen(string Description, string CharacterId, 
            string TitleId = null,
            string OkButtonLabelId = null, TouchEventHandler OkAction = null, 
            TouchEventHandler CloseAction = null)
        {
            textDesc.VAlign = TextFormatVAlign.MIDDLE;
            textDesc.HtmlText = Description;

            characterId = CharacterId;

            // A null title id falls back to the "UI.Error" key, which is then localized like any
            // other id.
            string title = TitleId ?? "UI.Error";

            textTitle.HtmlText = Root.Instance.Localization.FormatString(title);

            btnOk.LabelID = OkButtonLabelId;
            // With an OkAction, both it and BtnOk_TouchTap run on a tap once the show animation
            // has ended; the button is hidden only when neither an action nor a label id is given.
            if (OkAction != null)
            {
                btnOk.TouchTap += OkAction;
            }
            else if (OkButtonLabelId == null)
            {
                btnOk.Visible = false;
            }

            // Without a close action the close button stays hidden, which also makes
            // BackKeyHandler route to the OK button.
            if (CloseAction != null)
            {
                btnClose.TouchTap += CloseAction;
            }
            else
            {
                btnClose.Visible = false;
            }
        }

        protected override void OnAddedToStage(object sender, System.EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            cts = new CancellationTokenSource();
            tcts = new TweenCancellationToken();

            FlashTools.DisableUiInput(true, Name);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            UserInterface.MovieClips.Topbar.Instance.Hide(true);

            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.MIDDLE, 0f);

            btnOk.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.BOTTOM, 228.0f);


            topObjects = new DisplayObject[] { textTitle };
            bottomObjects = new DisplayObject[] { textDesc };
            buttonObjects = new DisplayObject[] { btnOk };
            fadeObjects = new List<object> { render };

            // Not awaited, so the show animation runs while the character loads; an unknown
            // character id leaves the render clip empty.
            MoreAsync.FireAndForgetTask(LoadCharacter());

            if(string.IsNullOrEmpty(btnOk.LabelID))
            {
                btnOk.LabelID = ("UI.OK");
            }

            FlashTools.StartShowAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () =>
            {
                FlashTools.DisableUiInput(false, Name);

                // Subscribed only after the animation ends, so a tap during the show cannot start
                // hiding.
                btnOk.TouchTap += BtnOk_TouchTap;
            });
        }

        private void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Unsubscribing first keeps a second tap from starting another hide animation and
            // removal.
            btnOk.TouchTap -= BtnOk_TouchTap;

            FlashTools.StartHideAnimation(topObjects, bottomObjects, buttonObjects, fadeObjects, () => { Root.Instance.MenuStack.Remove(this); }); 
        }

        private async Task LoadCharacter()
        {
            
            CharacterDataTable characterDataTable = Root.GetGlobalComponent<CharacterDataTable>();

            CharacterData characterData = null;

            characterDataTable.Characters.TryGetValue(characterId, out characterData);

            if (characterData != null)
            {
                GameObject go = await FlashTools.LoadCharacterAsync(render, characterData, false, null, cts.Token);

                if(go != null)
                {
                    // A null result skips posing; otherwise the loaded character is forced into
                    // its neutral pose at once.
                    go.GetComponent<CharacterAnimationController>().ForceAnimation("pose_neutral", 0.0f, true); 
                }
            }
        }

        protected override void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            cts?.Cancel();

            tcts?.Invoke(false);
        }

        public override InteractiveObject BackKeyHandler
        {
            get => btnClose.Visible ? btnClose : btnOk;
        }
    }
}
