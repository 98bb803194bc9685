// Stand-in for the Ixtarex engine's Color32 (8-bit RGBA colour; native engine library absent).
using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Color32 : IEquatable<Color32>
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static readonly Color32 Black = new Color32(0, 0, 0);
        public static readonly Color32 White = new Color32(255, 255, 255);
        public static readonly Color32 Red = new Color32(255, 0, 0);
        public static readonly Color32 Green = new Color32(0, 255, 0);
        public static readonly Color32 Blue = new Color32(0, 0, 255);
        public static readonly Color32 Yellow = new Color32(255, 255, 0);
        public static readonly Color32 Gray = new Color32(128, 128, 128);
        public static readonly Color32 Transparent = new Color32(0, 0, 0, 0);

        public Color32(byte r, byte g, byte b, byte a = 255) { R = r; G = g; B = b; A = a; }
        public Color32(Color32 c, byte a) : this(c.R, c.G, c.B, a) { }

        public Color32 WithR(byte r) => new Color32(r, G, B, A);
        public Color32 WithG(byte g) => new Color32(R, g, B, A);
        public Color32 WithB(byte b) => new Color32(R, G, b, A);
        public Color32 WithA(byte a) => new Color32(R, G, B, a);

        public uint ToARGB() => (uint)A << 24 | (uint)R << 16 | (uint)G << 8 | B;
        public static Color32 FromARGB(uint argb) => new Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));

        public Color ToColor() => new Color(R / 255f, G / 255f, B / 255f, A / 255f);

        static byte ToByte(float f) => (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f);
        public static explicit operator Color32(Color c) => new Color32(ToByte(c.R), ToByte(c.G), ToByte(c.B), ToByte(c.A));

        public unsafe void ToBytes(PixelFormat pixelFormat, byte* bytes)
        {
            switch (pixelFormat)
            {
                case PixelFormat.R8G8B8A8:
                case PixelFormat.R8G8B8A8_SRGB:
                    bytes[0] = R; bytes[1] = G; bytes[2] = B; bytes[3] = A;
                    break;
                case PixelFormat.R8G8B8:
                    bytes[0] = R; bytes[1] = G; bytes[2] = B;
                    break;
                case PixelFormat.B8G8R8A8:
                    bytes[0] = B; bytes[1] = G; bytes[2] = R; bytes[3] = A;
                    break;
                case PixelFormat.B8G8R8X8:
                    bytes[0] = B; bytes[1] = G; bytes[2] = R; bytes[3] = 255;
                    break;
                case PixelFormat.B8G8R8:
                    bytes[0] = B; bytes[1] = G; bytes[2] = R;
                    break;
                default:
                    throw new InvalidOperationException("Invalid pixel format.");
            }
        }

        public unsafe void ToBytes(PixelFormat pixelFormat, byte[] bytes, int index)
        {
            fixed (byte* p = bytes)
                ToBytes(pixelFormat, p + index);
        }

        public static unsafe Color32 FromBytes(PixelFormat pixelFormat, byte* bytes)
        {
            switch (pixelFormat)
            {
                case PixelFormat.R8G8B8A8:
                case PixelFormat.R8G8B8A8_SRGB:
                    return new Color32(bytes[0], bytes[1], bytes[2], bytes[3]);
                case PixelFormat.R8G8B8:
                    return new Color32(bytes[0], bytes[1], bytes[2]);
                case PixelFormat.B8G8R8A8:
                    return new Color32(bytes[2], bytes[1], bytes[0], bytes[3]);
                case PixelFormat.B8G8R8X8:
                case PixelFormat.B8G8R8:
                    return new Color32(bytes[2], bytes[1], bytes[0]);
                default:
                    throw new InvalidOperationException("Invalid pixel format.");
            }
        }

        public static unsafe Color32 FromBytes(PixelFormat pixelFormat, byte[] bytes, int index)
        {
            fixed (byte* p = bytes)
                return FromBytes(pixelFormat, p + index);
        }

        public static bool operator ==(Color32 a, Color32 b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color32 a, Color32 b) => !(a == b);
        public bool Equals(Color32 c) => this == c;
        public override bool Equals(object obj) => obj is Color32 c && this == c;
        public override int GetHashCode() => (int)ToARGB();
        public override string ToString() => $"({R}, {G}, {B}, {A})";
    }
}
