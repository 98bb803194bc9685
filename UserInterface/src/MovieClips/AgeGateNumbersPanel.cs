/*
 * Drives a two-digit age keypad. The constructor finds ten number buttons by name, labels them 0
 * to 9 and routes them and btnDelete to tap handlers that edit textAge one character at a time.
 * Any digit tap that is not ignored enables btnAccept.
 */
using System.Collections.Generic;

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
    public partial class AgeGateNumbersPanel : AgeGatePanel, IFastAccess
    {
        #region Export Vars

        [ExportVarToFla]
        public Textfield textAge;

        [ExportVarToFla]
        public MovieClip bgAge;

        [ExportVarToFla]
        public UIButton btnDelete;

        [ExportVarToFla]
        public UIButton btnAccept;

        #endregion


        public AgeGateNumbersPanel() : base()
        {
            #region Export Vars

            this.btnAccept.Anchor(VerticalAnchor.Bottom, 228);

            #endregion


            // NumberButton_TouchTap enforces the same limit of two on its own, because it appends
            // to Text directly.
            this.textAge.MaxChars = 2;

            this.btnAccept.LabelID = "UI.Confirm";

            // NUMBER BUTTONS
            for (int i = 0; i < 10; ++i)
            {
                // Each child from btnNumber_0 to btnNumber_9 must exist and be a UIButton.
                // Otherwise the as cast yields null and setting Label throws.
                UIButton btnNum = GetChildByName("btnNumber_" + i) as UIButton;
                btnNum.Label = i.ToString();
                btnNum.TouchTap += new TouchEventHandler(NumberButton_TouchTap);
            }


            // DELETE BUTTON
            this.btnDelete.TouchTap += new TouchEventHandler(BtnDelete_TouchTap);
        }

        private void BtnDelete_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if (this.textAge.Length > 0)
            {
                // Drops the last character, so "18" becomes "1". An empty field is left as it is.
                this.textAge.Text = this.textAge.Text.Remove(this.textAge.Length - 1);
            }
        }

        private void NumberButton_TouchTap(object sender, TouchEventArgs touchEvent)
        {
            if ((this.textAge.Length == 0) && (((sender) as UIButton).Label == "0"))
            {
                // Don't allow leading '0'.

                // A player with age 9 is ok. But we don't allow him to type '09'
                // It just looks nasty.
            }
            else
            {
                // This is set for every tap that is not ignored, including a third digit that is
                // not appended. For example, typing 1, 8, 5 gives "18" with btnAccept enabled. A 0
                // on an empty field is ignored, so "10" can be typed but "09" cannot.
                btnAccept.Enabled = true;
                
                if (this.textAge.Length < 2)
                {
                    this.textAge.Text += ((sender) as UIButton).Label;
                }
            }
        }
    }
}
