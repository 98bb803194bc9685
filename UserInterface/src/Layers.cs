/*
 * Builds and holds the stage's fixed stack of UI layers as static sprites. Init must run before
 * anything reads the layers or calls Kill. It adds the sprites to the stage in a fixed order,
 * which sets their order among the stage's children. It also prepares UICover as an invisible
 * input blocker and keeps its rectangle matched to the viewport through the stage resize event.
 * Kill later detaches the first five layers and disposes them together with DebugLayer.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using System;

namespace UserInterface
{
    public class Layers
    {
        public static Sprite BottomRenderLayer { get; private set; }
        public static Sprite ScreenLayer { get; private set; }
        public static Sprite TopRenderLayer { get; private set; }
        public static Sprite PopupLayer { get; private set; }
        public static Sprite TopLayer { get; private set; }
        public static Sprite DebugLayer { get; private set; }
        public static Sprite PopupStackLayer { get; private set; }
        /// <summary>
        /// Use this layer to cover the UI when there are popups above it, for example: while watching an ad
        /// </summary>
        public static Sprite UICover { get; private set; }

        public static void Init(Stage stage)
        {
            // With the stage and every layer mouse-disabled, only the children placed inside the
            // layers receive input. UICover is the one exception.
            stage.MouseEnabled = false;

            BottomRenderLayer = CreateAndAddLayer("BottomRenderLayer", stage);
            ScreenLayer = CreateAndAddLayer("ScreenLayer", stage);
            TopRenderLayer = CreateAndAddLayer("TopRenderLayer", stage);
            PopupLayer = CreateAndAddLayer("PopupLayer", stage);
            TopLayer = CreateAndAddLayer("TopLayer", stage);
            // UICover is added after TopLayer but before PopupStackLayer and DebugLayer, so it
            // sits between them in the stage's child order.
            UICover = CreateAndAddLayer("UICover", stage);
            // Alpha 0 with a black fill over the viewport gives an invisible surface that still
            // catches input once Visible is set to true.
            UICover.Alpha = 0.0f;
            UICover.Graphics.BeginFill(Color32.Black);
            UICover.Graphics.DrawRect(Root.Instance.LocalViewport);
            UICover.MouseEnabled = true;
            UICover.Visible = false;
            // The rectangle is drawn at the current viewport size, so this handler redraws it
            // whenever the stage resizes.
            stage.StageResized += Stage_StageResized;
            PopupStackLayer = CreateAndAddLayer("PopupStackLayer", stage);
            DebugLayer = CreateAndAddLayer("DebugLayer", stage);

            //Set ShowSafeArea AFTER adding all layers to stage
            Root.ShowSafeArea = Root.ShowSafeArea;
        }

        static void Stage_StageResized(object sender, EventArgs e)
        {
            // Clearing first keeps old rectangles from stacking up across resizes.
            UICover.Graphics.Clear();
            UICover.Graphics.BeginFill(Color32.Black);
            UICover.Graphics.DrawRect(Root.Instance.LocalViewport);
        }

        /// <summary>
        /// Layers start mouse-disabled so they pass input through to the layers beneath them.
        /// </summary>
        private static Sprite CreateAndAddLayer(string layerName, Stage stage)
        {
            var layer = new Sprite() {
                Name = layerName,
                MouseEnabled = false
            };

            stage.AddChild(layer);
            return layer;
        }

        /// <summary>
        /// Throws if Init has not run, since every layer would still be null.
        /// </summary>
        internal static void Kill()
        {
            BottomRenderLayer.Parent?.RemoveChild(BottomRenderLayer);
            ScreenLayer.Parent?.RemoveChild(ScreenLayer);
            TopRenderLayer.Parent?.RemoveChild(TopRenderLayer);
            PopupLayer.Parent?.RemoveChild(PopupLayer);
            TopLayer.Parent?.RemoveChild(TopLayer);

            BottomRenderLayer.Dispose();
            ScreenLayer.Dispose();
            TopRenderLayer.Dispose();
            PopupLayer.Dispose();
            TopLayer.Dispose();
            DebugLayer.Dispose();
        }
    }
}
