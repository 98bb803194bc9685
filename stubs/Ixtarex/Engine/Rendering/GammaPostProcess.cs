// Stand-in for the Ixtarex engine's GammaPostProcess (native engine library absent).
namespace Ixtarex.Engine
{
    public class GammaPostProcess : BasePostProcess
    {
        public GammaPostProcess() : base("PostProcess/Gamma.bdae") { }
    }
}
