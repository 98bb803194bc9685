/*
 * Provides a reusable modal popup with HTML text, a close button and optional action buttons, kept
 * above other menus without hiding them. When added to the stage, it hides the popup layer until
 * an optional blur backdrop has shown, then re-enables UI input and listens for language changes.
 * Text set through RefreshText is remembered so it can be localized again later. Closing removes
 * the popup and disposes any action buttons. Removal from the stage hides the blur and unhooks
 * both handlers.
 */
using System;
using System.Linq;
using Game;
using Game.Components;
using Game.Components.PostProcess;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;

namespace UserInterface.Screens
{
    [FastAccess(Factory = Fctr.Uf)]
    public class PopupGeneric : UIMenu
    {
        /// <summary>
        /// Null until AddButtons runs; Close and BackKeyHandler both allow for that.
        /// </summary>
        private                 UIButton[] Buttons;
        /// <summary>
        /// Index into Buttons of the back-key target used when the close button is hidden; an index
        /// out of range gives no handler.
        /// </summary>
        public int BackKeyHandlerIdx { get; set; } = 0;
        public                  Textfield               tf;
        public                  TemplateBg              bg;
        public                  MovieClip               bgText;
        public                  MovieClip               panel;
        public                  UIButton                btnClose;

        private readonly        PopupBlur               popupBlur;
        private                 bool                    isAcceptBackKey = true;

        private ScrollableTextfield scrollingText;
        private string text;
        private bool isLocIdText;

        public PopupGeneric(bool showBlur = true, bool accBackKey = true)
        {
            scrollingText = new ScrollableTextfield(tf);

            // With a blur, the darkening background is made fully transparent, so the blur alone
            // serves as the backdrop.
            if (showBlur)
            {
                bg.Alpha                = 0;
            }
            
            SingleInstance          = false;
            SingleInstanceOnTop     = false;
            
            if (showBlur)
            {
                popupBlur               = Root.GetGlobalComponent<PopupBlur>();
            }
            
            Priority                = 1;
            IsKeepingBelowVisible   = true;

            isAcceptBackKey = accBackKey;
        }

        protected override async void OnAddedToStage(object sender, EventArgs e)
        {
            btnClose.TouchTap += BtnClose_TouchTap;

            bg.BgTemplateName       = "Templates/BGRadial/BgFullScreenDarkening.tx";
            Anchor(HorizontalAnchor.Center);
            // The popup layer stays hidden while the blur comes in. It is shown again once the
            // awaited Show completes, or straight away when there is no blur.
            Layers.PopupStackLayer.Visible = false;

            if(popupBlur != null)
            {
                var popupHideLayers = FlashTools.DefaultLayersToHide();
                await popupBlur.Show(popupHideLayers);
            }

            Layers.PopupStackLayer.Visible = true;
            FlashTools.DisableUiInput(false, Name);

            Root.GetGlobalComponent<LocalizationComponent>().LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Reapplies the last text passed to RefreshText; text given to SetText is not stored, so
        /// it is not reapplied here.
        /// </summary>
        private void LanguageChanged(Culture? from, Culture to)
        {
            RefreshText(text, isLocIdText);
        }

        public void RefreshText(string text, bool isLocIdText = false)
        {
            this.text = text;
            this.isLocIdText = isLocIdText;
            // When isLocIdText is true the text is treated as a localization id and formatted;
            // otherwise it is shown as given.
            var curText = isLocIdText ? Root.GetGlobalComponent<LocalizationComponent>().FormatString(text) : text;
            tf.HtmlText = curText;
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            Anchor(HorizontalAnchor.Center);
        }

        private void BtnClose_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        
        public void SetText(string desc)
        {
            tf.HtmlText = desc;
            // The text backing clip is visible only when the new text makes the field scrollable.
            bgText.Visible = scrollingText.IsScrollable;
        }

        public void ShowCloseButton(bool visible)
        {
            btnClose.Visible         = visible;
        }

        public void AddButtons(UIButtonDescriptor[] descriptors)
        {
            Buttons = new UIButton[descriptors.Length];
            for (int i = 0; i < descriptors.Length; i++)
            {
                UIButtonDescriptor descriptor = descriptors[i];
                UIButton button               = CreateButton(descriptors[i].colorType);
                button.Name                   = descriptor.ID;
                button.LabelID                = descriptor.LabelID;
                // Buttons are centered on the panel, 1.1 button widths apart: for three buttons
                // the offsets are -1.1, 0 and +1.1 widths, and for two they are -0.55 and +0.55.
                button.X                      = panel.X + (i - descriptors.Length / 2f + 0.5f) * (button.Width * 1.1f);
                button.Anchor(VerticalAnchor.Bottom, 228);
                button.TouchTap              += descriptor.Callback;
                AddChild(button);
                Buttons[i]                    = button;
            }
        }

        private UIButton CreateButton(UIButtonDescriptor.ColorType colorType)
        {
            switch (colorType)
            {
                case UIButtonDescriptor.ColorType.RED:
                    return new UserInterface.Buttons.ButtonRed418x152();
                case UIButtonDescriptor.ColorType.GREEN:
                    return new UserInterface.Buttons.ButtonGreen418x152();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void OnRemovedFromStage(object sender, EventArgs e)
        {
            base.OnRemovedFromStage(sender,e);
            popupBlur?.Hide(false);
            btnClose.TouchTap        -= BtnClose_TouchTap;
            Root.GetGlobalComponent<LocalizationComponent>().LanguageChanged -= LanguageChanged;
        }

        private void Close()
        {
            // Each action button is detached from its parent before it is disposed.
            Root.Instance.RemovePopup(this);
            if (Buttons != null)
            {
                foreach(var btn in Buttons)
                {
                    btn.Parent?.RemoveChild(btn);
                    btn.Dispose();
                }
            }
        }

        /// <summary>
        /// When the back key is accepted, it maps to the close button if visible, otherwise to the
        /// action button at BackKeyHandlerIdx, or to nothing if no buttons were added. When it is
        /// refused, there is never a handler.
        /// </summary>
        public override InteractiveObject BackKeyHandler => isAcceptBackKey ? btnClose.Visible ? btnClose : Buttons?.ElementAtOrDefault(BackKeyHandlerIdx) : null;
    }
}
