// Stand-in for the Ixtarex engine's RenderTarget (headless: size/format/name kept, nothing drawn; native engine library absent).
using System;

namespace Ixtarex.Engine
{
    public class RenderTarget : IDisposable
    {
        public enum AttachmentType
        {
            Color,
            Depth,
            Stencil,
        }

        public enum FlipOp
        {
            Auto,
            None,
            Vertical,
        }

        public static RenderTarget ScreenRenderTarget { get; set; } = new RenderTarget(1280, 720, PixelFormat.R8G8B8A8, DepthFormat.D24S8, RenderTargetOptions.None, "Screen");

        public RenderTarget(int width, int height, PixelFormat format = PixelFormat.R8G8B8A8, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None, string name = null)
        {
            Width = width;
            Height = height;
            DepthFormat = depthFormat;
            Options = options;
            Name = name ?? "";
            ColorTexture = new Texture2D(width, height, format);
            DepthTexture = depthFormat == DepthFormat.None ? null : new Texture2D(width, height, PixelFormat.R32F);
        }

        public RenderTarget(RenderTarget original, TextureCubeFace face) : this(original.Width, original.Height, original.PixelFormat, original.DepthFormat, original.Options, original.Name) { }
        public RenderTarget(RenderTarget original, AntialiasingSetting antialiasing) : this(original.Width, original.Height, original.PixelFormat, original.DepthFormat, original.Options, original.Name) { }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Vector2 Size => new Vector2(Width, Height);
        public string Name { get; set; }
        public PixelFormat PixelFormat => ColorTexture.Format;
        public DepthFormat DepthFormat { get; }
        public RenderTargetOptions Options { get; }
        public Texture ColorTexture { get; private set; }
        public Texture DepthTexture { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool ForceParallel { get; set; }
        public RenderTarget DepthSource { get; private set; }

        public void ShareDepthFrom(RenderTarget other) { DepthSource = other; }
        public void SetFullViewport() { }

        public PixelFormat GetPixelFormat(AttachmentType attachment, int index) => attachment == AttachmentType.Color ? PixelFormat : PixelFormat.R32F;

        public byte[] ReadPixels(AttachmentType attachment, int index, PixelFormat format, FlipOp flip)
        {
            int bpp = format == PixelFormat.R8G8B8 || format == PixelFormat.B8G8R8 ? 3 : 4;
            return new byte[Width * Height * bpp];
        }

        public void BlitTexture(Texture texture, Material material, BlitTextureOptions options = BlitTextureOptions.None) { }
        public void BlitTexture(Texture texture, Texture texture2, Material material, BlitTextureOptions options = BlitTextureOptions.None) { }
        public void Clear(Color color) { }
        // Rendering is a no-op, so the saved image is the blank (transparent) picture of the target's size, as a PNG.
        public void SaveToFile(string fileName, PixelFormat format = PixelFormat.RGBA8888)
        {
            int width = System.Math.Max(Width, 1), height = System.Math.Max(Height, 1);
            var raw = new System.IO.MemoryStream();
            using (var zlib = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                    zlib.Write(row, 0, row.Length);
            }
            using var file = System.IO.File.Create(fileName);
            file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WritePngChunk(file, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
                (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
            WritePngChunk(file, "IDAT", raw.ToArray());
            WritePngChunk(file, "IEND", new byte[0]);
        }

        private static void WritePngChunk(System.IO.Stream stream, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            data.CopyTo(chunk, 4);
            uint crc = 0xFFFFFFFF;
            foreach (var b in chunk)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            stream.Write(new byte[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length }, 0, 4);
            stream.Write(chunk, 0, chunk.Length);
            stream.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }

        public static RenderTarget GetPooledTarget(int width, int height, PixelFormat format = PixelFormat.R8G8B8A8, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None) =>
            new RenderTarget(width, height, format, depthFormat, options, "Pooled");

        public static RenderTarget GetPooledTarget(int width, int height, PixelFormat[] formats, DepthFormat depthFormat = DepthFormat.None, RenderTargetOptions options = RenderTargetOptions.None) =>
            GetPooledTarget(width, height, formats != null && formats.Length > 0 ? formats[0] : PixelFormat.R8G8B8A8, depthFormat, options);

        public static void ReleasePooledTarget(RenderTarget target) => target?.Dispose();

        public void Dispose()
        {
            IsDisposed = true;
            ColorTexture?.Dispose();
            DepthTexture?.Dispose();
        }

        public override string ToString() => $"{Name} {Width}x{Height} {PixelFormat}";
    }
}
