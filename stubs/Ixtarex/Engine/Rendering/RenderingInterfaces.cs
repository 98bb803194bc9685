// Stand-in for the Ixtarex engine's small rendering interfaces (native engine library absent).
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public interface IRenderPassContext
    {
        void DrawFullscreenTriangle(Material material);
    }

    public interface IMaterialProvider
    {
        IEnumerable<Material> Materials { get; }
    }

    public interface IBounded
    {
        SceneNodeCullMode CullMode { get; set; }
    }

    public interface IExposureHandler
    {
    }

    public interface IGammaHandler
    {
    }

    public interface IDeferredRenderer
    {
        PixelFormat[] Formats { get; }
        IPostProcess Compositor { get; }
    }
}
