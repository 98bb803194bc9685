/*
 * Blends the layer captured by a BlendLayersSourcePostProcess with the current image, weighted by
 * Fade, but only in the main view. Other views get a plain pass-through. The effect stays off
 * until both materials are loaded and the source component has created its render target, which
 * happens on the source's first main-view pass. A DataChanged on either material reloads both of
 * them.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components.PostProcess
{
    // Used to draw a post process effect with intercating with another one
    // The RenderLayer name should match the one assigned to the
    // BlendLayersSourcePostProcess component
    [Component("Graphics/Post Process/BlendLayersTarget")]
    [FastAccess]
    public sealed class BlendLayersTargetPostProcess : Component, IPostProcess
    {
        private Material material;
        private Material passThrough;

        public string RenderLayer { get; set; } = "";

        /// <summary>
        /// Because SourceLayer's RenderTarget is created lazily, this stays false until the source
        /// has rendered a main view at least once.
        /// </summary>
        public bool PostProcessEnabled => material != null && passThrough != null && SourceLayer?.RenderTarget != null;

        public int PostProcessPassCount => 1;

        public bool ForceUseTargetDepth => false;

        /// <summary>
        /// SourceLayer must be set, and must hold a RenderTarget, before a main-view PostProcess
        /// call. PostProcessEnabled checks both.
        /// </summary>
        public BlendLayersSourcePostProcess SourceLayer { get; set; }

        /// <summary>
        /// Fade is not clamped. For example, Fade 0.25 sets Amount0 to 0.75 and Amount1 to 0.25 in
        /// UpdateMaterialParameters.
        /// </summary>
        public float Fade { get; set; }

        public BlendLayersTargetPostProcess()
        {
            UpdateMaterial();
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            if (!renderInfo.IsMainView)
            {
                // We avoid blending between two different post process target
                target.BlitTexture(source.ColorTexture, passThrough); 
                return;
            }

            UpdateMaterialParameters();
            // The weights are pushed on every main-view pass, so a Fade change shows up on the
            // next frame. The captured source layer is the first texture and the current image the
            // second.
            target.BlitTexture(SourceLayer.RenderTarget.ColorTexture, source.ColorTexture, material);
        }

        public void Dispose()
        {
            GameApplication.Instance.RenderContext.Run(() =>
            {
                DisposeMaterial();
            });
        }

        /// <summary>
        /// The old materials are disposed first, which unhooks their handlers before the reload, so
        /// no stale subscription keeps firing.
        /// </summary>
        private void UpdateMaterial()
        {
            DisposeMaterial();

            material = Material.FromFile("PostProcess/TextureBlend.bdae", "Add");
            material.DataChanged += material_DataChanged;

            passThrough = Material.FromFile("PostProcess/PassThrough.bdae", "PassThrough");
            passThrough.DataChanged += material_DataChanged;
        }

        private void DisposeMaterial()
        {
            if (material != null)
            {
                material.DataChanged -= material_DataChanged;
                material.Dispose();
                material = null;
            }

            if (passThrough != null)
            {
                passThrough.DataChanged -= material_DataChanged;
                passThrough.Dispose();
                passThrough = null;
            }
        }

        /// <summary>
        /// A change to either material reloads both, which keeps them in step.
        /// </summary>
        void material_DataChanged()
        {
            UpdateMaterial();
        }

        private void UpdateMaterialParameters()
        {
            material.GetParameter("Amount0").SetValue(1 - Fade);
            material.GetParameter("Amount1").SetValue(Fade);
        }
    }
}
