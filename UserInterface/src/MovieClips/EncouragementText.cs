/*
 * Plays a non-interactive encouragement text centered horizontally and 130 units above center,
 * then removes and disposes itself when its timeline reaches the last frame. SetLabelID writes one
 * localized string into both text fields nested inside "textAnim".
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Components;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.MovieClips
{
    public class EncouragementText : Control
    {
        public const float kOffsetY = -130;

        public EncouragementText()
        {
            MouseEnabled = MouseChildren = false;

            Anchor(HorizontalAnchor.CENTER, 0);
            Anchor(VerticalAnchor.CENTER, kOffsetY);

            // Adds the self-removal script on the last frame, TotalFrames - 1.
            AddFrameScript(TotalFrames - 1, RemoveThis);
        }

        void RemoveThis(MovieClip movie)
        {
            Parent.RemoveChild(this);
            Dispose();
        }

        public void SetLabelID(string id)
        {
            // Both fields sit under a "textAnim" clip nested in another "textAnim". Each gets the
            // same text, cut rather than spilled.
            var textAnim = (GetChildByName("textAnim") as MovieClip).GetChildByName("textAnim") as MovieClip;
            var tf = textAnim.GetChildByName("tf") as Textfield;
            var tf2 = textAnim.GetChildByName("tf2") as Textfield;

            tf.AntiSpillType = tf2.AntiSpillType = AntiSpillType.CutText;
            tf.HtmlText = tf2.HtmlText = Root.Instance.Localization.FormatString(new LocId(id));
        }
    }
}
