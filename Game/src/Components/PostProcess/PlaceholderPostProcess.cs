/*
 * Copies the source image unchanged to the target, one render layer below TordenixSuperUI. The
 * pass is enabled only while the world's global PopupBlur reports that its own post process is
 * enabled.
 */
using Ixtarex.Engine;

namespace Game.Components.PostProcess
{
    [Component("Graphics/Post Process/Placeholder Post Process", false)]
    [KeepInHeadlessMode(false)]
    public class PlaceholderPostProcess : Component, IPostProcess
    {
        private Material passThroughMaterial;

        private readonly PopupBlur popupBlur;

        public bool ForceUseTargetDepth => false;

        /// <summary>
        /// If no PopupBlur was found at construction, this stays false.
        /// </summary>
        public bool PostProcessEnabled => popupBlur?.PostProcessEnabled ?? false;

        public int PostProcessPassCount => 1;

        public string RenderLayer => (World.RenderLayer.TordenixSuperUI - 1).ToString();

        public PlaceholderPostProcess()
        {
            // The lookup happens once here, so a PopupBlur added to the world later is not seen.
            popupBlur = GameApplication.Instance.World.GetGlobalComponent<PopupBlur>();
            passThroughMaterial = Material.FromFile("PostProcess/PassThrough.bdae", "PassThrough");
        }

        public void Dispose()
        {
            // Material release is queued on the render context, and the null check skips disposal
            // once the field has been cleared.
            GameApplication.Instance.RenderContext.Run(() =>
            {
                if (passThroughMaterial != null)
                {
                    passThroughMaterial.Dispose();
                    passThroughMaterial = null;
                }
            });
        }

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            target.BlitTexture(source.ColorTexture, passThroughMaterial);
        }
    }
}
