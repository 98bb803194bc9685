/*
 * Label element component, listed as "Labels/Label text", that holds the text, its colour, its
 * font size and an optional outline with its own colour. Every setter goes through NotifySet. Font
 * size starts at 64, the outline colour at black, and the outline is switched off.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Game.Rewards;

namespace Game.Labels
{
    [Component("Labels/Label text")]
    public class LabelText : LabelElement
    {
        private String text;

        public String Text
        {
            get => text;
            set => this.NotifySet(ref text, value);
        }

        private Color32 textColor;

        public Color32 TextColor
        {
            get => textColor;
            set => this.NotifySet(ref textColor, value);
        }

        private int fontSize = 64;

        public int FontSize
        {
            get => fontSize;
            set => this.NotifySet(ref fontSize, value);
        }

        private bool withOutline;

        public bool WithOutline
        {
            get => withOutline;
            set => this.NotifySet(ref withOutline, value);
        }

        private Color32 outlineColor = Color32.Black;

        public Color32 OutlineColor
        {
            get => outlineColor;
            set => this.NotifySet(ref outlineColor, value);
        }
    }
}
