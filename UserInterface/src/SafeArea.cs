/*
 * Builds a container that marks the window's safe area with four yellow markers, one anchored to
 * each edge. Each marker is its own child container, anchored with zero offset against the
 * safe-area rectangle instead of the whole window, and holds a 4-by-4 filled sprite.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;

namespace UserInterface
{
    #region SafeArea

    public class SafeArea : ContainerControl
    {
        public const string kSafeAreaName = "safeArea";

        public SafeArea()
        {
            Name = kSafeAreaName;

            // The left and right markers stretch vertically, and the top and bottom markers
            // stretch horizontally, so together they trace all four edges.
            CreateBorder(HorizontalAnchor.Left, VerticalAnchor.Stretch);
            CreateBorder(HorizontalAnchor.Right, VerticalAnchor.Stretch);
            CreateBorder(HorizontalAnchor.Stretch, VerticalAnchor.Top);
            CreateBorder(HorizontalAnchor.Stretch, VerticalAnchor.Bottom);
        }

        private void CreateBorder(HorizontalAnchor ha, VerticalAnchor va)
        {
            Sprite spr = new Sprite();
            spr.Graphics.BeginFill(Color32.Yellow);
            spr.Graphics.DrawRect(new Rectangle(0, 0, 4, 4));
            spr.Graphics.EndFill();
            ContainerControl border = new ContainerControl();
            // Anchor offsets are measured from the safe-area rectangle, so the zero offsets place
            // each marker on that rectangle's edge.
            border.AnchorReference = AnchorReference.WindowSafeAreaRectangle;
            border.Anchor(ha, 0f);
            border.Anchor(va, 0f);
            border.AddChild(spr);
            AddChild(border);
        }

        /// <summary>
        /// This uses the same anchoring as CreateBorder but holds a red text label in place of the
        /// yellow square.
        /// </summary>
        private void CreateBorderTitle(HorizontalAnchor ha, VerticalAnchor va, string title)
        {
            Textfield txt = new Textfield(){ Text = title, TextColor32 = Color32.Red };
            ContainerControl border = new ContainerControl();
            border.AnchorReference = AnchorReference.WindowSafeAreaRectangle;
            border.Anchor(ha, 0f);
            border.Anchor(va, 0f);
            border.AddChild(txt);
            AddChild(border);
        }
    }

    #endregion
}
