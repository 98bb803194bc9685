/*
 * Applies a book color and a list of symbol colors to material color handlers, and fills or
 * empties symbol fill controllers according to a count. Each property setter stores its value and
 * reapplies the affected handlers at once. Init runs the three updates on both create and start,
 * so values set before the handler references were assigned are still applied later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.ColorMixerLevelMechanic;
using static Game.Utils.BallColorUtils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Scripts.MagicBookLevelMechanic
{
    [Component("Scripts/LevelMechanics/MagicBook/MaterialController")]
    public class MaterialController : Component
    {
        public MaterialBallColorHandler BookColorHandler { get; set; }
        public MaterialBallColorHandler CurrentSymbolColorHandler { get; set; }
        public List<MaterialBallColorHandler> SymbolColorHandlers { get; set; }
        public List<SymbolFillController> SymbolFillHandlers { get; set; }

        /// <summary>
        /// The book color is also copied to CurrentSymbolColorHandler, so both handlers always show
        /// the same color.
        /// </summary>
        public BallColor BookColor
        {
            get => bookColor;
            set
            {
                bookColor = value;
                UpdateBookColor();
            }
        }

        public List<BallColor> SymbolColors
        {
            get => symbolColors;
            set
            {
                symbolColors = value;
                UpdateSymbolColors();
                UpdateSymbolFillings();
            }
        }

        public int FilledSymbolCount
        {
            get => filledSymbolCount;
            set
            {
                filledSymbolCount = value;
                UpdateSymbolFillings();
            }
        }

        BallColor bookColor;
        List<BallColor> symbolColors;
        int filledSymbolCount;

        protected override void OnCreate() => Init();

        public override void OnStart() => Init();

        private void Init()
        {
            UpdateBookColor();
            UpdateSymbolColors();
            UpdateSymbolFillings();
        }

        private void UpdateBookColor()
        {
            // Each handler is optional; a null reference is skipped, not an error.
            if (BookColorHandler != null)
            {
                BookColorHandler.BallColor = bookColor;
            }

            if (CurrentSymbolColorHandler != null)
            {
                CurrentSymbolColorHandler.BallColor = bookColor;
            }
        }

        private void UpdateSymbolColors()
        {
            // A null color list counts as zero, so no symbol handler is recolored.
            var symbolCount = symbolColors?.Count ?? 0;

            // Take pairs handlers with colors by position; with 4 handlers and 3 colors, the
            // fourth handler keeps its old color, and extra colors without a handler are ignored.
            SymbolColorHandlers?.Take(symbolCount)?.ForEach(UpdateSymbolColor);
        }

        private void UpdateSymbolColor(MaterialBallColorHandler symbolColorHandler)
        {
            // IndexOf returns the first match, so a handler listed twice gets the color at its
            // first position both times.
            var index = SymbolColorHandlers.IndexOf(symbolColorHandler);

            symbolColorHandler.BallColor = symbolColors[index];
        }

        private void UpdateSymbolFillings()
        {
            // For 5 handlers and a count of 2, the first two are filled and the last three are
            // emptied by the next line; a negative count empties all of them, and a count above 5
            // fills all of them.
            SymbolFillHandlers?.Take(filledSymbolCount)?.ForEach(symbolFillHandler => symbolFillHandler.Fill());
            SymbolFillHandlers?.Skip(filledSymbolCount)?.ForEach(symbolFillHandler => symbolFillHandler.Empty());
        }
    }
}
