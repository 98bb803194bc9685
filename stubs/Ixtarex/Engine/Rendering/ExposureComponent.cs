// Stand-in for the Ixtarex engine's ExposureComponent (headless: no luminance measured; native engine library absent).
namespace Ixtarex.Engine
{
    public class ExposureComponent : Component, IExposureHandler
    {
        public float Compensation { get; set; }

        public void UpdateExposure(RenderTarget source, RenderInfo renderInfo) { }
        public Texture GetLuminanceTexture(RenderInfo renderInfo) => null;
        public float GetEffectiveCompensation(RenderInfo renderInfo) => Compensation;
    }
}
