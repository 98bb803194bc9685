/*
 * Shows a ban screen: the message given to the constructor fills the description field once the
 * screen is added to the stage, a localized title fills the header, and the customer care button
 * asks CaptainPlanet to show customer care in the in-game browser.
 */
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using Ixtarex.Aspects;
using System;

namespace UserInterface.Screens
{
    public class Ban : UIMenu
    {
        public TemplateBg bg;
        public MovieClip bgPanel;
        public Textfield textTitle;
        public Textfield textDesc;
        public UIButton btnCustomerCare;

        public MovieClip render;

        /// <summary>
        /// Fixed at construction and read only in OnAddedToStage, when the text fields are filled.
        /// </summary>
        private readonly string banMessage;

        public Ban(string banMessage)
        {
            this.banMessage = banMessage;
        }

        protected override void OnAddedToStage(object sender, EventArgs e)
        {
            base.OnAddedToStage(sender, e);

            bg.BgTemplateName = "Templates/BGRadial/BgFullScreenDarkening.tx";

            // Half the viewport height minus the panel's Y, e.g. height 720 and bgPanel.Y 100 give
            // 260, passed to VerticalCenterScreen.
            var vy = Stage.LocalViewport.Height / 2f - bgPanel.Y;
            this.Anchor(Ixtarex.Engine.UI.Layout.HorizontalAnchor.Center, 0f);
            this.VerticalCenterScreen(vy);
            btnCustomerCare.TouchTap += BtnCustomerCare_TouchTap;
            btnCustomerCare.LabelID = "UI.CustomerCare";

            textTitle.HtmlText = Root.Instance.Localization.FormatString((LocId)"UI.BanTitle");
            textDesc.HtmlText = banMessage;

            var scrollableTextfield = new ScrollableTextfield(textDesc, true);
        }

        private void BtnCustomerCare_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            var captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            // Always passes the Undefined ban type, whatever the ban message says.
            captainPlanet.InGameBrowser_ShowCustomerCareWithBANType(CaptainPlanet.BanType.Undefined);
        }
    }
}
