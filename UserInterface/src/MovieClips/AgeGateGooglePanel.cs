/*
 * Sets up a consent panel with three bottom-anchored buttons and a localized description made
 * scrollable. It labels the accept-and-play and privacy-policy buttons, and btnClose gets no label
 * here.
 */
using Game;
using UserInterface;
using UserInterface.Components;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

using UserInterface.MovieClips;


using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    public partial class AgeGateGooglePanel : AgeGatePanel, IFastAccess
    {
        #region Export Vars

        [ExportVarToFla]
        public MovieClip textBox;

        [ExportVarToFla]
        public Textfield textDesc;

        [ExportVarToFla]
        public UIButton btnClose;

        [ExportVarToFla]
        public UIButton btnPrivacyPolicy;

        [ExportVarToFla]
        public UIButton btnAcceptAndPlay;

        #endregion


        public AgeGateGooglePanel() : base()
        {
            #region Export Vars

            this.btnAcceptAndPlay.Anchor(VerticalAnchor.Bottom, 228);
            this.btnPrivacyPolicy.Anchor(VerticalAnchor.Bottom, 228);
            this.btnClose.Anchor(VerticalAnchor.Bottom, 42);

            #endregion
            this.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AgeGateConsentPanel");

            // This local shadows the textDesc field, so this.textDesc is needed on this line to
            // reach the field. The wrapper is not stored anywhere.
            ScrollableTextfield textDesc = new ScrollableTextfield(this.textDesc, true);
            
            
            this.btnAcceptAndPlay.LabelID = "UI.GoogleAcceptAndPlay";
            this.btnPrivacyPolicy.LabelID = "UI.PrivacyPolicy";

        }

    }
}
