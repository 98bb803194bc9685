using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Util;
using Manhattan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UserInterface.Components;
using UserInterface.MovieClips;

namespace UserInterface.Screens
{
    /// <summary>
    /// UI Menu for generic error.
    /// </summary>
    public class GenericError : UIMenu
    {
        /// <summary>
        /// UI components
        /// </summary>
        public TemplateBg bg = null;
        public Textfield textTitle = null;
        public Textfield textDesc = null;
        public MovieClip render = null;
        public UIButton btnOk = null;

        private List<DisplayObject> topObjects;
        private List<DisplayObject> bottomObjects;
        private List<DisplayObject> buttonObjects;
        private List<GameObject> fadeObjects;

        /// <summary>
        /// The embedded animator in the render component
        /// </summary>
        private EmbeddedAnimatorComponent crabAnimator;
        private string[] crabAnimationClips;
        private int currentCrabAnimationClipIndex;

        private CancellationTokenSource cts;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The message text for the error</param>
        public GenericError(string message)
        {
            // Set in the constructor, so the text fields must already exist before OnAddedToStage
            // runs.
            this.textTitle.AntiSpillType = this.textDesc.AntiSpillType = AntiSpillType.Facial;
            this.textTitle.HtmlText = FlashTools.ToUppercase(Root.Instance.Localization.FormatString((LocId)"UI.Error"));
            this.textDesc.HtmlText = message;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Middle, 0);

            btnOk.Anchor(VerticalAnchor.Bottom, 228f);

            // Lays out once by hand, because the description is centred against btnOk, which has
            // just been anchored.
            OnResize(sender, e);

            // Ensure topbar is hidden if this menu is above the Menus scene
            Topbar.Instance.Hide(true);

            // A fresh token on each add lets OnRemovedFromStage cancel the load that belongs to
            // this showing.
            cts = new CancellationTokenSource();

            // Load image asset
            MoreAsync.FireAndForgetTask(LoadCharacter());

            // Set before the show animation so the label is in place while the button animates in.
            btnOk.LabelID = "UI.OK";

            this.topObjects = new List<DisplayObject>
            {
                textTitle,
                textDesc,
                render
            };

            // Left empty but kept non-null because the show and hide animations take all four
            // lists.
            this.bottomObjects = new List<DisplayObject>();

            this.buttonObjects = new List<DisplayObject>
            {
                btnOk
            };

            this.fadeObjects = new List<GameObject>
            {
                this.bg.gameObject
            };

            // OK is only wired after the show animation completes, so taps during the animation do
            // nothing.
            FlashTools.StartShowAnimation(this.topObjects, this.bottomObjects, this.buttonObjects, this.fadeObjects, callback: () =>
            {
                this.btnOk.TouchTap -= this.BtnOk_TouchTap;
                this.btnOk.TouchTap += this.BtnOk_TouchTap;
            });
        }

        /// <summary>
        /// Load the character
        /// </summary>
        /// <returns></returns>
        private async Task LoadCharacter()
        {
            // Loading stops when the menu is removed; go is null if the template did not load.
            GameObject go = await FlashTools.LoadTemplateAsync(render, "Templates/UIParticles/CrabNoConnection.tx", 30f, cancellationToken: cts.Token);

            if (go != null)
            {
                // Get its animator component
                crabAnimator = go.GetComponent<EmbeddedAnimatorComponent>();

                // Set the sequence of clips to play
                crabAnimationClips = new string[] { "idle", "idle", "idle_random_2" };

                // Add an event handler so the embedded animator can be synchronized with the clip
                crabAnimator.EventHandlers += CrabAnimator_EventHandlers;
            }
        }

        /// <summary>
        /// Event called when interacting with the "OK" button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="touchEvent"></param>
        private void BtnOk_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // Input is blocked during the hide animation so the OK handler cannot start a second
            // hide.
            FlashTools.DisableUiInput(true, this.Name);

            FlashTools.StartHideAnimation(this.topObjects, this.bottomObjects, this.buttonObjects, this.fadeObjects, callback: () =>
            {
                FlashTools.DisableUiInput(false, this.Name);
                // Input is enabled again before removal, so it is not left disabled after this
                // menu is gone.
                Root.Instance.MenuStack.Remove(this);
            });
        }

        /// <summary>
        /// The event called when the "crabAnimator" is used.
        /// All events are sent by this object. Not usefull here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CrabAnimator_EventHandlers(object sender, AnimatorEventArgs e)
        {
            // We only wait for the CLIP END event
            if (e.Name == "clipEnd")
            {
                // Go to next animation (if we're at the end, then go back to beginning)
                currentCrabAnimationClipIndex = (currentCrabAnimationClipIndex + 1) % crabAnimationClips.Length;
                // The index starts at 0, so the first clipEnd moves to index 1; the clips play
                // idle, idle, idle_random_2 and then wrap to 0.
                crabAnimator.CurrentClipName = crabAnimationClips[currentCrabAnimationClipIndex];
            }
        }

        /// <summary>
        /// Called when this menu is resized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            // Button Ok does not move.
            FlashTools.VerticalCenterDisplayObject(textDesc, render, btnOk);
        }

        /// <summary>
        /// Called when this menu is removed from the screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender, e);

            this.btnOk.TouchTap -= this.BtnOk_TouchTap;

            // Cancels LoadCharacter if it is still running, so no handler is attached after
            // teardown.
            cts.Cancel();

            // Remove the event handler added when animating the embedded asset
            if (crabAnimator != null)
            {
                // The null check covers removal before the load finished, when no handler was ever
                // attached.
                crabAnimator.EventHandlers -= CrabAnimator_EventHandlers;
            }
        }

        /// <summary>
        /// The back key acts as the OK button, so it follows the same hide-then-close path.
        /// </summary>
        public override InteractiveObject BackKeyHandler => btnOk;
    }
}
