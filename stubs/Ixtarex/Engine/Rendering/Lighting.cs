// Stand-in for the Ixtarex engine's DirectionalLightComponent and ShadowMap (headless: state kept; native engine library absent).
namespace Ixtarex.Engine
{
    public class DirectionalLightComponent : SceneNodeComponent
    {
        public Color Color { get; set; } = Color.White;
        public float Intensity { get; set; } = 1f;
    }

    public class ShadowMap
    {
        public DirectionalLightComponent Light { get; set; }
    }
}
