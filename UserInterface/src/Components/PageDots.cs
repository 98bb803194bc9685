/*
 * Draws a row of page-indicator dots from one shared bitmap of a white circle. The selected dot is
 * full size and opaque, and the others are faded and shrunk. SetSelectedDot moves the highlight by
 * child index, and the bitmap data is disposed when the control leaves the stage.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
namespace UserInterface.Components
{
    public class PageDots : Control
    {
        const float DisabledAlpha = 0.55f;
        const float DisabledScale = 0.75f;
        const int DotRadius = 20;
        /// <summary>
        /// Twice DotRadius, so the bitmap fits the circle drawn at (20, 20).
        /// </summary>
        public static int DotSize = 40;
        const string DotNamePrefix = "PageDot_";

        int CurrentDotIndex = 0;
        BitmapData bmpData;

        public PageDots(int NumberOfDots, int CurrentDotIndex = 0)
        {
            this.CurrentDotIndex = CurrentDotIndex;

            Sprite dot = new Sprite();
            dot.Graphics.BeginFill(Color32.White);
            dot.Graphics.DrawCircle(DotRadius, DotRadius, DotRadius);

            bmpData = new BitmapData(DotSize, DotSize, true);
            bmpData.Draw(dot);

            RemovedFromStage += PageDots_RemovedFromStage;

            for (int i = 0; i < NumberOfDots; i++)
            {
                Sprite container = new Sprite();
                // Every dot shares bmpData, and the offset puts the circle's centre at the
                // container origin so scaling shrinks it around the centre.
                Bitmap bitmap = new Bitmap(bmpData, false) {
                    Name = container.Name = DotNamePrefix + i,
                    X = -DotRadius,
                    Y = -DotRadius };

                container.AddChild(bitmap);
                // Dots sit 60 px apart: i = 0 gives x = 20, i = 1 gives 80, i = 2 gives 140.
                container.X = i * (DotSize + DotRadius) + DotRadius;
                container.Y = DotRadius;

                AddChild(container);

                if (i != CurrentDotIndex)
                {
                    container.Alpha = DisabledAlpha;
                    container.ScaleX = container.ScaleY = DisabledScale;
                }
            }
        }

        public void SetSelectedDot(int NextDotIndex)
        {
            // The child index equals the dot index only because the containers are the sole
            // children, added in order.
            var prevDot = GetChildAt(CurrentDotIndex);
            prevDot.Alpha = DisabledAlpha;
            prevDot.ScaleX = prevDot.ScaleY = DisabledScale;

            CurrentDotIndex = NextDotIndex;

            var currDot = GetChildAt(CurrentDotIndex);
            currDot.Alpha = 1;
            currDot.ScaleX = currDot.ScaleY = 1;
        }

        void PageDots_RemovedFromStage(object sender, EventArgs e)
        {
            bmpData.Dispose();
        }
    }
}
