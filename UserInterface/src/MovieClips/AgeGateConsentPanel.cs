/*
 * Builds the consent panel. The constructor anchors the three buttons, reads the notice text from
 * the CaptainPlanet system as a native string, restyles its links, localizes it into textDesc and
 * wraps that field in a ScrollableTextfield. A tap on the wrapper's hit area goes to
 * TextField_TouchTap, which asks CaptainPlanet to show vendors.
 */
using System;

using Game;
using UserInterface;
using UserInterface.Components;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

using UserInterface.MovieClips;


using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;

using Game.Utils;

namespace UserInterface.MovieClips
{
    public partial class AgeGateConsentPanel : AgeGatePanel, IFastAccess
    {
        #region Export Vars

        [ExportVarToFla]
        public MovieClip textBox;

        [ExportVarToFla]
        public Textfield textDesc;

        [ExportVarToFla]
        public UIButton btnAccept;

        [ExportVarToFla]
        public UIButton btnLearnMore;

        [ExportVarToFla]
        public UIButton btnDecline;

        #endregion


        public AgeGateConsentPanel() : base()
        {
            #region Export Vars

            this.btnAccept.Anchor(VerticalAnchor.Bottom, 228);
            this.btnLearnMore.Anchor(VerticalAnchor.Bottom, 42);
            this.btnDecline.Anchor(VerticalAnchor.Bottom, 42);

            #endregion
            string noticeText = "";
            // The pointer is kept so that it reaches DestroyNativeString only after
            // NativeStringToString has read the text out of it.
            IntPtr noticeTextPointer = GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_GetNoticeText();
            noticeText = MoreMarshal.NativeStringToString(noticeTextPointer);
            // Any exception from the two rewrites is swallowed. noticeText then keeps the form
            // left by the last step that finished, and that text is still shown.
            try
            {
                // Replace the <a> tags with colored, underlined <font> tags
                noticeText = StringExtension.ReplaceHTMLTag(noticeText, "a", "font", "color='#129bfd'");
                noticeText = StringExtension.AppendHTMLTag(noticeText, "font", "u", "");
            }
            catch(Exception)
            {

            }
            this.textDesc.HtmlText = Root.Instance.Localization.FormatString(noticeText);
            MoreMarshal.DestroyNativeString(noticeTextPointer);

            ScrollableTextfield scrollableDesc = new ScrollableTextfield(this.textDesc, true);

            
            this.btnAccept.LabelID = "UI.AcceptAndClose";
            this.btnLearnMore.LabelID = "UI.LearnMore";
            this.btnDecline.LabelID = "UI.Decline";

            // The handler sits on the whole hit area, so a tap anywhere on the notice shows
            // vendors, not only a tap on a link.
            scrollableDesc.hitArea.TouchTap += TextField_TouchTap;
        }

        private void TextField_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // FlashTools turns UI input off before the vendor call and turns it back on after
            // 1000, so further taps are not taken during that span.
            FlashTools.DisableUiInputAndEnableAfter(1000);
            GameApplication.Instance.GetSystem<CaptainPlanet>().CMP_ShowVendors();
        }
    }
}
