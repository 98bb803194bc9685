// Stand-in for the Ixtarex engine's rendering enums (native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public enum PixelFormat
    {
        Unknown = 0,
        R8G8B8A8 = 1,
        R8G8B8A8_UNorm = R8G8B8A8,
        ColorR8G8B8A8 = R8G8B8A8,
        RGBA = R8G8B8A8,
        RGBA8888 = R8G8B8A8,
        R8G8B8A8_SRGB = 2,
        R8G8B8 = 3,
        B8G8R8A8 = 4,
        A8R8G8B8 = B8G8R8A8,
        B8G8R8X8 = 5,
        B8G8R8 = 6,
        R16F = 7,
        RG16F = 8,
        RGB16F = 9,
        RGBA16F = 10,
        R32F = 11,
        RG32F = 12,
        RGB32F = 13,
        RGBA32F = 14,
        RGBA128F = RGBA32F,
        B10F_G11F_R11F = 15,
        R16G16B16A16_UNorm = 16,
    }

    public enum DepthFormat
    {
        None = 0,
        D24 = 1,
        D24S8 = 2,
        Depth24Stencil8 = D24S8,
        Depth24_Stencil8 = D24S8,
        D24_UNorm_S8_UInt = D24S8,
    }

    [Flags]
    public enum RenderTargetOptions
    {
        None = 0,
        CanRead = 1,
        GenerateDepthTexture = 2,
    }

    [Flags]
    public enum BlitTextureOptions
    {
        None = 0,
        NoBlend = 1,
        UseStencil = 2,
        IgnoreSubCameraParameters = 4,
    }

    public enum TextureFilter
    {
        Nearest,
        Linear,
        LinearMipNone,
    }

    public struct TextureWrap : IEquatable<TextureWrap>
    {
        public enum Modes
        {
            Repeat,
            ClampEdge,
            MirroredRepeat,
        }

        public Modes U;
        public Modes V;

        public TextureWrap(Modes mode) { U = mode; V = mode; }
        public TextureWrap(Modes u, Modes v) { U = u; V = v; }

        public static readonly TextureWrap Repeat = new TextureWrap(Modes.Repeat);
        public static readonly TextureWrap Clamp = new TextureWrap(Modes.ClampEdge);
        public static readonly TextureWrap Mirror = new TextureWrap(Modes.MirroredRepeat);

        public static bool operator ==(TextureWrap a, TextureWrap b) => a.U == b.U && a.V == b.V;
        public static bool operator !=(TextureWrap a, TextureWrap b) => !(a == b);
        public bool Equals(TextureWrap w) => this == w;
        public override bool Equals(object obj) => obj is TextureWrap w && this == w;
        public override int GetHashCode() => (int)U * 8 + (int)V;
    }

    public struct StencilState
    {
        public bool Enabled;
        public CompareFunction TestFunction;
        public uint Value;
        public uint TestMask;
        public uint WriteMask;
        public StencilOperation TestFailOperation;
        public StencilOperation DepthFailOperation;
        public StencilOperation DepthPassOperation;
    }

    public static class PixelFormatExtensions
    {
        public static int SizeInBytes(this PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.R8G8B8:
                case PixelFormat.B8G8R8:
                    return 3;
                case PixelFormat.R16F:
                    return 2;
                case PixelFormat.RG16F:
                    return 4;
                case PixelFormat.RGB16F:
                    return 6;
                case PixelFormat.RGBA16F:
                case PixelFormat.R16G16B16A16_UNorm:
                case PixelFormat.RG32F:
                    return 8;
                case PixelFormat.RGB32F:
                    return 12;
                case PixelFormat.RGBA32F:
                    return 16;
                default:
                    return 4;
            }
        }
    }

    public enum CullMode
    {
        None,
        Clockwise,
        CounterClockwise,
        Counterclockwise = CounterClockwise,
        Front,
        Back,
    }

    public enum BlendMode
    {
        Normal,
        Alpha,
        Additive,
        Multiply,
    }

    public enum StencilOperation
    {
        Keep,
        Zero,
        Replace,
        Increment,
        Decrement,
        Invert,
    }

    public enum PrimitiveType
    {
        PointList,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip,
    }

    public enum CompareFunction
    {
        Never,
        Less,
        Equal,
        LessEqual,
        Greater,
        NotEqual,
        GreaterEqual,
        Always,
    }

    public enum BloomSampling
    {
        DualLinearAuto,
        DualLinear5,
        DualLinear7,
    }

    public enum SourceColorSpace
    {
        Gamma,
        Linear,
    }

    public enum AntialiasingSetting
    {
        None,
        MSAA2x,
        MSAA4x,
    }

    public enum VisibilityMode
    {
        Enabled,
        Disabled,
    }

    public enum TextureCubeFace
    {
        PositiveX,
        NegativeX,
        PositiveY,
        NegativeY,
        PositiveZ,
        NegativeZ,
    }
}
