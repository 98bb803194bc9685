/*
 * Shows a separator label and, when extraLine is given, adds a second multiline text field below
 * it that copies the label's format, width and x position.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.MovieClips
{
    public class Separator : MovieClip
    {
        public Textfield tf = null;
        private Textfield textExtra = null;

        public Separator(string separatorText, string extraLine = null)
        {
            tf.Text = separatorText;
            if (extraLine != null)
            {
                textExtra = new Textfield();
                textExtra.TextFormat = tf.TextFormat;
                textExtra.FontSize = 40;
                textExtra.Multiline = true;
                textExtra.Width = tf.Width;
                textExtra.HtmlText = extraLine;
                // The height is set after HtmlText, so it fits the text that was just assigned.
                textExtra.Height = textExtra.TextHeight;
                // LocalBounds is read before AddChild, so it measures only the existing content,
                // and the extra line sits 20 below it.
                textExtra.Y = LocalBounds.Bottom + 20;
                textExtra.X = tf.X;
                AddChild(textExtra);
            }
        }
    }
}
