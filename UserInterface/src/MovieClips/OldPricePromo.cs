/*
 * Text field that stretches a line clip across its label whenever the label changes.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class OldPricePromo : UITextField
    {
        public MovieClip promoLine;
        public override string Label
        {
            get => base.Label;
            // The base label is set first so the text width is current; the line then reaches 16
            // past each side, e.g. field X 10 and width 50 give X -6 and width 82.
            set
            {
                base.Label = value;
                promoLine.X = tf.X - 16;
                promoLine.Width = tf.TextWidth + 32;
            }
        }
    }
}
