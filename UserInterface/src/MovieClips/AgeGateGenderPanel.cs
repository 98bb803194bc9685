/*
 * Sets up the gender step of the age gate. The constructor localizes every text, using a separate
 * description key on Android, puts a leading u tag on the four link labels, and leaves both gender
 * boxes unchecked. Both boxes share GenderButton_TouchTap, which plays a select sound and keeps at
 * most one box checked. GenderControlsEnabling lets a caller show or hide the accept button and
 * turn tap input on the two boxes on or off together.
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
    public partial class AgeGateGenderPanel : AgeGatePanel, IFastAccess
    {
        #region Export Vars

        [ExportVarToFla]
        public AgeGateCheckBox maleButton;

        [ExportVarToFla]
        public AgeGateCheckBox femaleButton;

        [ExportVarToFla]
        public Textfield textGender;

        [ExportVarToFla]
        public Textfield textMale;

        [ExportVarToFla]
        public Textfield textFemale;

        [ExportVarToFla]
        public AgeGateLink privacyPolicy;
        [ExportVarToFla]
        public AgeGateLink termsOfUse;
        [ExportVarToFla]
        public AgeGateLink EULA;
        [ExportVarToFla]
        public AgeGateLink cookiesPolicy;

        [ExportVarToFla]
        public Textfield textDesc;

        [ExportVarToFla]
        public UIButton btnAccept;

        #endregion


        public AgeGateGenderPanel() : base()
        {
            #region Export Vars

            this.btnAccept.Anchor(VerticalAnchor.Bottom, 228);
            this.textDesc.VAlign = TextFormatVAlign.BOTTOM;
            textGender.AntiSpillType = textMale.AntiSpillType =textFemale.AntiSpillType = AntiSpillType.EMBEDDED_TEXT;
                textDesc.AntiSpillType = AntiSpillType.GENERIC;

            ScrollableTextfield scrollableDesc = new ScrollableTextfield(this.textDesc, true);
            #endregion
            // Android reads UI.AgeGateDescAndroid and every other platform reads UI.AgeGateDesc.
            // Both texts go into the same bottom-aligned, scrollable field.
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                this.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AgeGateDescAndroid");
            }
            else
            {
                this.textDesc.HtmlText = Root.Instance.Localization.FormatString("UI.AgeGateDesc");
            }
            this.textGender.HtmlText = Root.Instance.Localization.FormatString("UI.Gender");
            this.textMale.VAlign = this.textFemale.VAlign = this.textGender.VAlign = TextFormatVAlign.BOTTOM;
            this.textMale.HtmlText = Root.Instance.Localization.FormatString("UI.Male");
            this.textFemale.HtmlText = Root.Instance.Localization.FormatString("UI.Female");
            privacyPolicy.Label = "<u>" + Root.Instance.Localization.FormatString("UI.PrivacyPolicy");
            termsOfUse.Label = "<u>" + Root.Instance.Localization.FormatString("UI.TermsOfUse");
            EULA.Label = "<u>" + Root.Instance.Localization.FormatString("UI.EULA");
            cookiesPolicy.Label = "<u>" + Root.Instance.Localization.FormatString("UI.GoogleCookiesPolicy");

            btnAccept.LabelID = "UI.AcceptAndClose";
            // Both boxes start unchecked. Within this class, only GenderButton_TouchTap clears a
            // box after this point.
            maleButton.Checked = false;
            femaleButton.Checked = false;
            // One handler serves both boxes and tells them apart by comparing sender with
            // maleButton.
            maleButton.TouchTap += new TouchEventHandler(GenderButton_TouchTap);
            femaleButton.TouchTap += new TouchEventHandler(GenderButton_TouchTap);
        }

        /// <summary>
        /// When enable is false, hides btnAccept and blocks mouse input on both gender boxes. When
        /// it is true, restores all three. The checked state of the boxes is left unchanged.
        /// </summary>
        public void GenderControlsEnabling( bool enable )
        {
            btnAccept.Visible = enable;
            femaleButton.MouseEnabled = enable;
            maleButton.MouseEnabled = enable;

        }
        private void GenderButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            // The cast holds because only maleButton and femaleButton are wired to this handler.
            AgeGateCheckBox checkBox = (AgeGateCheckBox)sender;
            
            // The null-conditional call skips the sound when AudioGlobalActor is null, and the
            // exclusivity check below still runs.
            Root.Instance.AudioGlobalActor?.StartAction("sfx_ui_select");

            // Checked is read after the tap has been handled. When it reads true, the other box
            // is cleared, so at most one gender stays checked.
            if (checkBox.Checked)
            {
                if (sender == maleButton)
                {
                    femaleButton.Checked = false;
                }
                else
                {
                    // Any sender other than maleButton is treated as femaleButton. Unchecking a
                    // box changes neither box, so both can end up unchecked again.
                    maleButton.Checked = false;
                }
            }
        }
    }
}
