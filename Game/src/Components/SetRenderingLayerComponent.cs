using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Game.Components
{
    // OnStart does not work on objects instantiated via the prefab manager
    [ComponentAttribute("SetRenderingLayerComponent")]
    public class SetRenderingLayerComponent : Component
    {
        public enum RenderingLayer
        {
            /// <summary>
            /// Higher values are drawn later, so the background sits far above the three regular
            /// level layers and foreground far below.
            /// </summary>
            Background = 9000, // NOTE: This must be so high so that VSS does not clip it against 
            //       the main view. This layer should be well above the 3 regular level layers.
            Tile = -400,
            PaintArea = -300,
            Bomb = -500,
            Highlight = -600,
            Foreground = -9000
        }

        public RenderingLayer BaseLayer { get; set; } = RenderingLayer.Tile;

        protected override void OnCreate()
        {
            // Set in OnCreate as well as OnStart because prefab instances may never get OnStart.
            GameObject.SetRenderingLayer(BaseLayer.ToInt());
        }

        public override void OnStart()
        {
            GameObject.SetRenderingLayer(BaseLayer.ToInt());
        }
    }
}
