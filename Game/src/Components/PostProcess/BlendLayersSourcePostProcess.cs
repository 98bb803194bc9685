/*
 * Copies each main-view frame's colour into a private render target and passes the same image
 * through unchanged to the next stage. Other views only get a plain pass-through. The captured
 * target is what BlendLayersTargetPostProcess reads through its SourceLayer. The target is created
 * lazily from the first main-view source and is freed on the render context.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.PostProcess
{
    // Component used to mark a specific PostProcess effect,
    // which should be rendered in the main render target, for later
    // usage in the BlendLayersTargetPostProcess
    [Component("Graphics/Post Process/BlendLayersSource")]
    [FastAccess]
    public class BlendLayersSourcePostProcess : Component, IPostProcess
    {
        private Material material;

        public string RenderLayer { get; set; } = "";

        /// <summary>
        /// The effect is on only while the pass-through material is loaded, so Dispose, which nulls
        /// it, also turns the effect off.
        /// </summary>
        public bool PostProcessEnabled => material != null;

        public int PostProcessPassCount => 1;

        public bool ForceUseTargetDepth => false;

        public RenderTarget RenderTarget { get; private set; }

        public BlendLayersSourcePostProcess()
        {
            material = Material.FromFile("PostProcess/PassThrough.bdae", "PassThrough");
        }

        /// <summary>
        /// Both resources are released inside the render context and then nulled, so a second call
        /// finds nothing left to free.
        /// </summary>
        public void Dispose()
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                if (material != null)
                {
                    material.Dispose();
                    material = null;
                }

                if (RenderTarget != null)
                {
                    RenderTarget.Dispose();
                    RenderTarget = null;
                }
            });
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            if (!renderInfo.IsMainView)
            {
                // We avoid blending between two different post process target
                target.BlitTexture(source.ColorTexture, material);
                return;
            }

            // The target is sized and formatted from the first main-view source only. Later size
            // changes do not recreate it.
            if (RenderTarget == null)
            {
                RenderTarget = new RenderTarget(source.Width, source.Height, source.ColorTexture.Format, DepthFormat.Depth24_Stencil8, 0, "BlendLayersSourcePostProcess");
            }

            RenderTarget?.BlitTexture(source.ColorTexture, material, BlitTextureOptions.IgnoreSubCameraParameters);
            // The main output gets the same copy, so this effect leaves the visible image
            // unchanged.
            target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.IgnoreSubCameraParameters);
        }
    }
}
