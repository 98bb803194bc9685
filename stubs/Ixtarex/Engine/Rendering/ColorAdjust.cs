// Stand-in for the Ixtarex engine's colour-adjust types (native engine library absent).
namespace Ixtarex.Engine
{
    public class ColorAdjustParameters
    {
        public Vector3 BlackPoint { get; set; } = Vector3.Zero;
        public Vector3 WhitePoint { get; set; } = Vector3.One;
        public float Saturation { get; set; } = 1f;
    }

    public interface IColorAdjuster
    {
        ColorAdjustParameters ApplyColorAdjustParameters(ColorAdjustParameters parameters);
    }
}
