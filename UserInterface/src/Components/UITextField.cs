/*
 * A text control whose text is set either directly as HTML through Label or through a localization
 * ID in LabelID. While the control is on stage it listens for language changes and resolves the ID
 * again, so the shown text follows the current language.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Components {
    public class UITextField : Control
    {
        public Textfield tf;
        protected string labelID = null;

        public TextFormatVAlign VAlign
        {
            get => tf.VAlign;
            set => tf.VAlign = value;
        }

        public UITextField()
        {
            // Mouse input is disabled on the control, its children and the text field, so it never
            // takes touches.
            MouseEnabled = false;
            MouseChildren = false;
            tf.MouseEnabled = false;

            tf.VAlign = TextFormatVAlign.Middle;
            tf.AntiSpillType = AntiSpillType.None;

            AddedToStage += AddedToStageHandler;
            RemovedFromStage += RemovedFromStageHandler;
        }

        public virtual string Label
        {
            get
            {
                return tf.HtmlText;
            }
            set
            {
                tf.HtmlText = value;
            }
        }

        public virtual string LabelID
        {
            get
            {
                return labelID;
            }
            set
            {
                labelID = value;
                RefreshText();
            }
        }

        private void AddedToStageHandler(object sender, System.EventArgs e)
        {
            if (Root.Instance.Localization != null)
            {
                Root.Instance.Localization.LanguageChanged += LanguageChangedHandler;
            }
            // Refreshing here also picks up a language change made while the field was off stage,
            // when no listener was attached.
            RefreshText();
        }

        private void RemovedFromStageHandler(object sender, System.EventArgs e)
        {
            if (Root.Instance.Localization != null)
            {
                // Unsubscribing keeps the localization service from holding a handler for a field
                // that is off stage.
                Root.Instance.Localization.LanguageChanged -= LanguageChangedHandler;
            }
        }

        protected virtual void LanguageChangedHandler(Culture? from, Culture to)
        {
            RefreshText();
        }

        /// <summary>
        /// Does nothing when there is no ID or no localization service. The resolved string is
        /// written through Label, so it is set as HTML.
        /// </summary>
        public virtual void RefreshText()
        {
            if (labelID != null && Root.Instance.Localization != null)
            {
                Label = Root.Instance.Localization.FormatString(new LocId(labelID));
            }
        }
    }
}
