// Stand-in for the Ixtarex engine's PassThroughPostProcess: copies the source to the target (drawing is a no-op).
namespace Ixtarex.Engine
{
    public class PassThroughPostProcess : Component, IPostProcess
    {
        public bool PostProcessEnabled => Enabled;
        public bool ForceUseTargetDepth => false;
        public int PostProcessPassCount => 1;
        public string RenderLayer => "";

        public void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            target.BlitTexture(source.ColorTexture, null, BlitTextureOptions.None);
        }
    }
}
