// Stand-in for the Ixtarex engine's IPostProcess (native engine library absent).
namespace Ixtarex.Engine
{
    public interface IPostProcess
    {
        bool PostProcessEnabled { get; }
        bool ForceUseTargetDepth { get; }
        int PostProcessPassCount { get; }
        string RenderLayer { get; }
        void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass);
    }
}
