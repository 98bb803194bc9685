using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    [FastAccess]
    public struct Color : IColor, IFastAccess
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public static readonly Color Black = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        public static readonly Color Grey = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        public static readonly Color White = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        public static readonly Color Red = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        public static readonly Color Yellow = new Color(1.0f, 1.0f, 0.0f, 1.0f);
        public static readonly Color Green = new Color(0.0f, 1.0f, 0.0f, 1.0f);
        public static readonly Color Cyan = new Color(0.0f, 1.0f, 1.0f, 1.0f);
        public static readonly Color Blue = new Color(0.0f, 0.0f, 1.0f, 1.0f);
        public static readonly Color Magenta = new Color(1.0f, 0.0f, 1.0f, 1.0f);
        public static readonly Color Orange = new Color(1.0f, 0.5f, 0.0f, 1.0f);
        public static readonly Color Clear = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        public static readonly Color Maroon = new Color(0.5f, 0.0f, 0.0f, 1.0f);
        public static readonly Color Olive = new Color(0.5f, 0.5f, 0.0f, 1.0f);
        public static readonly Color Navy = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        public static readonly Color Purple = new Color(0.5f, 0.0f, 0.5f, 1.0f);
        public static readonly Color DefaultNormal = new Color(0.5f, 0.5f, 1.0f, 0.5f);

        static Color()
        {
            TypeDescriptor.AddAttributes(typeof(Color), new Attribute[] { new TypeConverterAttribute(typeof(ColorTypeConverter)) });
        }

        public Color(float r, float g, float b, float a = 1.0f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(Color color, float alpha = 1.0f) : this(color.R, color.G, color.B, alpha)
        {
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return lhs.R != rhs.R || lhs.G != rhs.G || lhs.B != rhs.B || lhs.A != rhs.A;
        }

        public static bool operator ==(Color lhs, Color rhs)
        {
            return !(lhs != rhs);
        }

        public static Color operator *(Color c, float v)
        {
            return new Color(c.R * v, c.G * v, c.B * v, c.A * v);
        }

        public static Color operator /(Color c, float v)
        {
            return new Color(c.R / v, c.G / v, c.B / v, c.A / v);
        }

        public static Color operator *(float v, Color c)
        {
            return c * v;
        }

        public static Color operator +(Color x, Color y)
        {
            return new Color(x.R + y.R, x.G + y.G, x.B + y.B, x.A + y.A);
        }

        public static Color operator *(Color x, Color y)
        {
            return new Color(x.R * y.R, x.G * y.G, x.B * y.B, x.A * y.A);
        }

        public override bool Equals(object obj)
        {
            return obj is Color r && this == r;
        }

        public bool Equals(Color v)
        {
            return this == v;
        }

        public Color WithR(float R)
        {
            return new Color(R, G, B, A);
        }

        public Color WithG(float G)
        {
            return new Color(R, G, B, A);
        }

        public Color WithB(float B)
        {
            return new Color(R, G, B, A);
        }

        public Color WithA(float A)
        {
            return new Color(R, G, B, A);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + R.GetHashCode();
                hash = hash * 23 + G.GetHashCode();
                hash = hash * 23 + B.GetHashCode();
                hash = hash * 23 + A.GetHashCode();
                return hash;
            }
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R, G, B, A);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(R, G, B);
        }

        public override string ToString()
        {
            return $"({ R}, { G}, { B}, { A})";
        }

        public float Luminosity => R * 0.29f + G * 0.6f + B * 0.11f;

        public float sRGBLuminance => sIntensityToLinear(R) * 0.2126f + sIntensityToLinear(G) * 0.7152f + sIntensityToLinear(B) * 0.0722f;

        public Color ToLinearGamma()
        {
            return new Color(GameMath.Pow(R, 2.2f), GameMath.Pow(G, 2.2f), GameMath.Pow(B, 2.2f), A);
        }

        public Color ToSrgbGamma()
        {
            return new Color(GameMath.Pow(R, 0.45454545454f), GameMath.Pow(G, 0.45454545454f), GameMath.Pow(B, 0.45454545454f), A);
        }

        public static Color Min(Color a, Color b)
        {
            return new Color(GameMath.Min(a.R, b.R), GameMath.Min(a.G, b.G), GameMath.Min(a.B, b.B), GameMath.Min(a.A, b.A));
        }

        public static Color Max(Color a, Color b)
        {
            return new Color(GameMath.Max(a.R, b.R), GameMath.Max(a.G, b.G), GameMath.Max(a.B, b.B), GameMath.Max(a.A, b.A));
        }

        public Color ToWhite(float ratio)
        {
            return new Color(GameMath.Lerp(R, 1.0f, ratio), GameMath.Lerp(G, 1.0f, ratio), GameMath.Lerp(B, 1.0f, ratio), 1.0f);
        }

        public Color ToBlack(float ratio)
        {
            return new Color(GameMath.Lerp(R, 0.0f, ratio), GameMath.Lerp(G, 0.0f, ratio), GameMath.Lerp(B, 0.0f, ratio), 1.0f);
        }

        public Color Saturate(float ratio)
        {
            var luminosity = Luminosity;
            return new Color(GameMath.Lerp(luminosity, R, ratio), GameMath.Lerp(luminosity, G, ratio), GameMath.Lerp(luminosity, B, ratio), 1.0f);
        }

        public static Color Mix(Color a, Color b, float ratio)
        {
            return new Color(GameMath.Lerp(a.R, b.R, ratio), GameMath.Lerp(a.G, b.G, ratio), GameMath.Lerp(a.B, b.B, ratio), GameMath.Lerp(a.A, b.A, ratio));
        }

        static float LinearTosIntensity(float l)
        {
            if (l <= 0.0f)
            {
                return 0.0f;
            }
            else if (l >= 1.0f)
            {
                return 1.0f;
            }
            else if (l < 0.0031308f)
            {
                return l * 12.92f;
            }
            return (1.055f * GameMath.Pow(l, 0.41666f) - 0.055f);
        }

        static float sIntensityToLinear(float s)
        {
            if (s < 0.04045f)
            {
                return s / 12.92f;
            }

            return GameMath.Pow((s + 0.055f) / 1.055f, 2.4f);
        }

        public static Color sRGBToLinear(Color srgb)
        {
            return new Color(sIntensityToLinear(srgb.R), sIntensityToLinear(srgb.G), sIntensityToLinear(srgb.B), srgb.A);
        }

        public static Color LinearTosRGB(Color linear)
        {
            return new Color(LinearTosIntensity(linear.R), LinearTosIntensity(linear.G), LinearTosIntensity(linear.B), linear.A);
        }

        public static Color GammaToLinear(Color c)
        {
            return new Color(GameMath.Pow(c.R, 2.2f), GameMath.Pow(c.G, 2.2f), GameMath.Pow(c.B, 2.2f), c.A);
        }

        public static Color LinearToGamma(Color c)
        {
            return new Color(GameMath.Pow(c.R, 0.45454545454f), GameMath.Pow(c.G, 0.45454545454f), GameMath.Pow(c.B, 0.45454545454f), c.A);
        }

        public Color32 ToColor32()
        {
            return (Color32)this;
        }

        /// <summary>
        /// Converts this color to an array of bytes            
        /// </summary>
        public unsafe void ToBytes(PixelFormat pixelFormat, byte[] bytes, int index)
        {
            fixed (byte* ptr = bytes)
                ToBytes(pixelFormat, ptr + index);
        }

        /// <summary>
        /// Converts this color to an array of bytes, starting at the specified pointer.
        /// <warning>Make sure that your pointers has enough remaining size to write this color.</warning>
        /// </summary>
        public unsafe void ToBytes(PixelFormat pixelFormat, byte* bytes)
        {
            switch (pixelFormat)
            {
#if ! IXTAREX_LEGACY_FORMATS
                case PixelFormat.R16F:
                    Half.FromSingle(R).ToBytes(bytes);
                    break;
                case PixelFormat.RG16F:
                    Half.FromSingle(R).ToBytes(bytes);
                    Half.FromSingle(G).ToBytes(bytes + 2);
                    break;
                case PixelFormat.RGB16F:
                    Half.FromSingle(R).ToBytes(bytes);
                    Half.FromSingle(G).ToBytes(bytes + 2);
                    Half.FromSingle(B).ToBytes(bytes + 4);
                    break;
                case PixelFormat.RGBA16F:
                    Half.FromSingle(R).ToBytes(bytes);
                    Half.FromSingle(G).ToBytes(bytes + 2);
                    Half.FromSingle(B).ToBytes(bytes + 4);
                    Half.FromSingle(A).ToBytes(bytes + 6);
                    break;
                case PixelFormat.R32F:
                    {
                        float r = R;
                        *(int*)bytes = (int)*(uint*)&r;
                    }
                    break;
                case PixelFormat.RG32F:
                    {
                        float r = R;
                        float g = G;
                        *(int*)bytes = (int)*(uint*)&r;
                        *(int*)(bytes + 4) = (int)*(uint*)&g;
                    }
                    break;
                case PixelFormat.RGB32F:
                    {
                        float r = R;
                        float g = G;
                        float b = B;
                        *(int*)bytes = (int)*(uint*)&r;
                        *(int*)(bytes + 4) = (int)*(uint*)&g;
                        *(int*)(bytes + 8) = (int)*(uint*)&b;
                    }
                    break;
                case PixelFormat.RGBA32F:
                    {
                        float r = R;
                        float g = G;
                        float b = B;
                        float a = A;
                        *(int*)bytes = (int)*(uint*)&r;
                        *(int*)(bytes + 4) = (int)*(uint*)&g;
                        *(int*)(bytes + 8) = (int)*(uint*)&b;
                        *(int*)(bytes + 12) = (int)*(uint*)&a;
                    }
                    break;
                case PixelFormat.B10F_G11F_R11F:
                    {
                        var uintBytes = (uint*)bytes;
                        var r = Half.FromSingle(R);
                        var g = Half.FromSingle(G);
                        var b = Half.FromSingle(B);
                        uint rBits = 0;
                        uint gBits = 0;
                        uint bBits = 0;
                        r.ToBytes((byte*)(&rBits));
                        g.ToBytes((byte*)(&gBits));
                        b.ToBytes((byte*)(&bBits));
                        *uintBytes = (((rBits) >> 4) << 21) | (((gBits) >> 4) << 10) | ((bBits) >> 5);
                    }
                    break;
#endif
                case PixelFormat.R8G8B8A8:
                case PixelFormat.R8G8B8A8_SRGB:
                case PixelFormat.R8G8B8:
                case PixelFormat.B8G8R8A8:
                case PixelFormat.B8G8R8X8:
                case PixelFormat.B8G8R8:
                    ToColor32().ToBytes(pixelFormat, bytes);
                    break;
                default:
                    throw new InvalidOperationException("Invalid pixel format.");
            }
        }

        public static unsafe Color FromBytes(PixelFormat pixelFormat, byte[] bytes, int index)
        {
            fixed (byte* ptr = bytes)
                return FromBytes(pixelFormat, ptr + index);
        }

        public static unsafe Color FromBytes(PixelFormat pixelFormat, byte* bytes)
        {
            switch (pixelFormat)
            {
#if ! IXTAREX_LEGACY_FORMATS
                case PixelFormat.R16F:
                    {
                        var l = Half.FromBytes(bytes).ToSingle();
                        return new Color(l, l, l, 1.0f);
                    }
                case PixelFormat.RG16F:
                    return new Color
                        (
                        Half.FromBytes(bytes).ToSingle(),
                        Half.FromBytes(bytes + 2).ToSingle(),
                        0.0f,
                        1.0f
                        );
                case PixelFormat.RGB16F:
                    return new Color
                        (
                        Half.FromBytes(bytes).ToSingle(),
                        Half.FromBytes(bytes + 2).ToSingle(),
                        Half.FromBytes(bytes + 4).ToSingle(),
                        1.0f
                        );
                case PixelFormat.RGBA16F:
                    return new Color
                        (
                        Half.FromBytes(bytes).ToSingle(),
                        Half.FromBytes(bytes + 2).ToSingle(),
                        Half.FromBytes(bytes + 4).ToSingle(),
                        Half.FromBytes(bytes + 6).ToSingle()
                        );
                case PixelFormat.R32F:
                    {
                        var l = ((float*)bytes)[0];
                        return new Color(l, l, l, 1.0f);
                    }
                case PixelFormat.RG32F:
                    return new Color
                        (
                        ((float*)bytes)[0],
                        ((float*)bytes)[1],
                        0.0f,
                        1.0f
                        );
                case PixelFormat.RGB32F:
                    return new Color
                        (
                        ((float*)bytes)[0],
                        ((float*)bytes)[1],
                        ((float*)bytes)[2],
                        1.0f
                        );
                case PixelFormat.RGBA32F:
                    return new Color
                        (
                        ((float*)bytes)[0],
                        ((float*)bytes)[1],
                        ((float*)bytes)[2],
                        ((float*)bytes)[3]
                        );
                case PixelFormat.B10F_G11F_R11F:
                    {
                        var value = *(uint*)bytes;
                        var r = value >> 21 & 0x7ff;
                        var g = value >> 10 & 0x7ff;
                        var b = value & 0x3ff;
                        r = (r << 4) | (r >> 2 & 0xF);
                        g = (g << 4) | (g >> 2 & 0xF);
                        b = (b << 5) | (b & 0x1F);
                        return new Color
                            (
                            Half.FromBytes((byte*)(&r)).ToSingle(),
                            Half.FromBytes((byte*)(&g)).ToSingle(),
                            Half.FromBytes((byte*)(&b)).ToSingle(),
                            1.0f
                            );
                    }
#endif
                case PixelFormat.R8G8B8A8:
                case PixelFormat.R8G8B8A8_SRGB:
                case PixelFormat.R8G8B8:
                case PixelFormat.B8G8R8A8:
                case PixelFormat.B8G8R8X8:
                case PixelFormat.B8G8R8:
                    return Color32.FromBytes(pixelFormat, bytes).ToColor();
                default:
                    throw new InvalidOperationException("Invalid pixel format.");
            }
        }

        private const int FastTokenR = 1;
        private const int FastTokenG = 2;
        private const int FastTokenB = 3;
        private const int FastTokenA = 4;
        private const int FastTokenLuminosity = 5;
        private const int FastTokenSRGBLuminance = 6;

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
                return;

            switch (token)
            {
                case FastTokenR:
                    R = (float)value;
                    return;
                case FastTokenG:
                    G = (float)value;
                    return;
                case FastTokenB:
                    B = (float)value;
                    return;
                case FastTokenA:
                    A = (float)value;
                    return;
                case FastTokenLuminosity:
                    break;
                case FastTokenSRGBLuminance:
                    break;
                default:
                    throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return null;

            switch (token)
            {
                case FastTokenR:
                    return R;
                case FastTokenG:
                    return G;
                case FastTokenB:
                    return B;
                case FastTokenA:
                    return A;
                case FastTokenLuminosity:
                    return Luminosity;
                case FastTokenSRGBLuminance:
                    return sRGBLuminance;
                default:
                    throw new FastAccessException(token);
            }
        }

        static Dictionary<FastTokenKey, int> __FastAccessMap; private static int GetFastToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap == null) { __FastAccessMap = new Dictionary<FastTokenKey, int> { { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"R"), FastTokenR}, { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"G"), FastTokenG}, { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"B"), FastTokenB}, { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"A"), FastTokenA}, { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"Luminosity"), FastTokenLuminosity}, { new FastTokenKey(@"[Ixtarex.Engine.Math.dll]Ixtarex.Engine.Color", @"sRGBLuminance"), FastTokenSRGBLuminance} }; }  int value; __FastAccessMap.TryGetValue(fastTokenKey, out value); value |= level << 24; return value; }
    }
}
