using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Game;
using Game.Tracking;
using Manhattan;
using System;
using UserInterface.Components;
using UserInterface.MovieClips;
using System.Collections.Generic;
using Game.Scripts.Events;

namespace UserInterface.Screens
{
    // UI Menu for the Font download screen
    public class FontDownload : UIMenu
    {
        // UI components
        public TemplateBg bg;
        public MovieClip bgCover;
        public MovieClip render;
        public MovieClip iconDLC;
        public MovieClip textRender;
        public MovieClip iconLoading;
        public UIButton btnYes;
        public UIButton btnClose;

        // Installation object for the language pack
        private Installation installation;
        // The new language selected requested
        private string lang;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="installation"></param>
        /// <param name="lang"></param>
        public FontDownload(Installation installation, string lang)
        {
            this.installation = installation;
            this.lang = lang;
        }

        /// <summary>
        /// Called when this menu is put on the screen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            // Base setup runs first so the menu is attached before its children are laid out and
            // anchored.
            base.OnAddedToStage(sender, e);

            // Background
            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";
            FlashTools.ResizeBg(bgCover);
            Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Middle, 0);

            // Ensure lower topbar is hidden if this menu is above the Menus scene
            Topbar.Instance.Hide(true);

            // Picture from path comes here
            FlashTools.LoadPhoto("Menus/images/MikeOnDLCScreen.png", render);

            // Download Yes button position
            btnYes.Anchor(Ixtarex.Engine.UI.Layout.VerticalAnchor.Bottom, 228f);

            // The spinner takes the Yes button's vertical slot so it appears in place of the
            // buttons once they are hidden.
            iconLoading.Y = btnYes.Y;
            iconLoading.Visible = false;
            btnYes.TouchTap += BtnYes_TouchTap;

            // Close button
            btnClose.TouchTap += BtnClose_TouchTap;

            // Runs after btnYes is anchored because the text is centred between render and btnYes.
            SetLanguageText(lang);

            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.FONT_DLC_OPEN);
        }

        /// <summary>
        /// Set the language image
        /// </summary>
        /// <param name="languageCode"></param>
        private void SetLanguageText(string languageCode)
        {
            FlashTools.LoadPhoto("Menus/images/FontDLC/" + languageCode + ".png", textRender);

            // Scale image
            DisplayObject img = textRender.GetChildAt(textRender.NumChildren - 1);
            // Resets the scale to 1 so the measured Width and Height used below match the loaded
            // image.
            img.ScaleX = img.ScaleY = 1;

            FlashTools.VerticalCenterDisplayObject(textRender, render, btnYes);
            // Shifts up by half the height, so with a height of 80 the image moves up by 40.
            textRender.Y -= textRender.Height * 0.5f;

            // Assuming the text is always in the middle
            textRender.X = 540f - (textRender.Width * 0.5f);
        }

        /// <summary>
        /// Event called "Yes" button interactions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="touchEvent"></param>
        private void BtnYes_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Root.GetGlobalComponent<GameTrackingComponent>().UiEvent(GameTrackingComponent.UiAction.FONT_DLC_YES);

            // Both buttons are hidden right away so a second tap cannot subscribe OnFinished twice
            // or force the download again.
            iconLoading.Visible = true;
            // Disable UI elements
            btnYes.Visible = btnClose.Visible = false;

            // Check if font DLC is already installed. Should never be the case since the menu should not be accessible. Close the menu either way.
            if (installation.IsFinished)
            {
                // With the buttons already hidden, closing is the only way out of this state.
                Close();
            }
            else
            {
                // Listen to the FinishedEventHandler to trigger input
                installation.OnFinished += OnFinished;

                // OnFinished is subscribed before the install is forced, so a download that
                // finishes at once still closes the menu.
                try
                {
                    // Force the installation to the higher priority to speed up the download
                    DlcManager.Instance.ForceInstallation(installation);
                }
                catch (DlcManager.DlcException)
                {
                    // On a DlcException the menu closes and a notice is shown; the OnFinished
                    // subscription stays in place.
                    DlcError();
                }
            }
        }

        /// <summary>
        /// Event called "Close" button interactions.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="touchEvent"></param>
        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// Called when the input installation is finished successfully
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFinished(object sender, Installation.FinishedEventData e)
        {
            Close();
        }

        /// <summary>
        /// Close this menu
        /// </summary>
        private void Close()
        {
            // Every exit path (close, finish, error) ends here, so removing the menu from the
            // stack is the one teardown step.
            Root.Instance.MenuStack.Remove(this);
        }

        /// <summary>
        /// Close and display a Pop-up that warn the player that the DLC failed.
        /// </summary>
        private void DlcError()
        {
            // The menu closes before the popup opens, so the popup is not stacked under this
            // screen.
            Close();
            Root.GetGlobalComponent<EventManager>().UI_ShowOKPopup?.Invoke(null, Root.Instance.Localization.FormatString((LocId)"UI.DLCError"), true, "UI.OK");
            // The retry starts after the popup is shown, so the player sees the notice whatever
            // the retry does.
            DlcManager.Instance.RetryToc();
        }
    }
}
