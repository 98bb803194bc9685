// Stand-in for the Ixtarex engine's Texture (headless: size/format kept, no GPU data; native engine library absent).
using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    public class Texture : IDisposable
    {
        [Flags]
        public enum CreateOptions
        {
            None = 0,
            CreateMipmaps = 1,
        }

        public Texture() { }
        public Texture(int width, int height, PixelFormat format) { Width = width; Height = height; Format = format; }

        public IntPtr Handle { get; protected set; }
        public string FileName { get; set; } = "";
        public string Name { get; set; } = "";
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public Vector2 Size => new Vector2(Width, Height);
        public PixelFormat Format { get; protected set; } = PixelFormat.R8G8B8A8;
        public TextureFilter Filter { get; set; } = TextureFilter.Linear;
        public TextureWrap WrapMode { get; set; } = TextureWrap.Repeat;
        public bool IsDisposed { get; private set; }

        public static Texture FromFile(string fileName, CreateOptions options = CreateOptions.None) => FromFile(fileName, System.IO.Path.GetFileNameWithoutExtension(fileName ?? ""), options);
        public static Texture FromFile(string fileName, string name, CreateOptions options = CreateOptions.None) => new Texture { FileName = fileName, Name = name };
        public static Texture FromHandle(IntPtr handle) => handle == IntPtr.Zero ? null : new Texture { Handle = handle };

        public static void OnDataChanged(string filePath) { }

        public virtual void Dispose() { IsDisposed = true; }
        public override string ToString() => string.IsNullOrEmpty(FileName) ? $"Texture {Width}x{Height} {Format}" : FileName;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, PixelFormat format = PixelFormat.R8G8B8A8) : base(width, height, format) { }

        public static Texture2D FromGenerator<T>(int width, int height, Func<int, int, T> generator, PixelFormat format = PixelFormat.R8G8B8A8, bool createMipmaps = false)
        {
            return new Texture2D(width, height, format);
        }
    }
}
