// Stand-in for the Ixtarex engine's PostProcessManager (post-process settings; native engine library absent).
namespace Ixtarex.Engine
{
    public class PostProcessManager
    {
        public static bool EnableDepthTextureUsage { get; set; }
        public static float RenderTargetSizeScale { get; set; } = 1f;
        public static int RenderTargetCount { get; set; } = 1;
        public static PixelFormat RenderTargetPixelFormat { get; set; } = PixelFormat.R8G8B8A8;
        public static AntialiasingSetting RenderTargetAntialiasingSetting { get; set; } = AntialiasingSetting.None;
    }
}
