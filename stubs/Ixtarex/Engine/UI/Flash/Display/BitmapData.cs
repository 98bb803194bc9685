// Stand-in for the Ixtarex engine's BitmapData (headless: size kept, drawing is a no-op, no GPU texture; native engine library absent).
using System;
using System.IO;
using System.Threading.Tasks;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Flash.Display
{
	public class BitmapData : IDisposable
	{
		public BitmapData(int width, int height, bool transparent = true)
		{
			Width = width;
			Height = height;
			Transparent = transparent;
		}

		public int Width { get; }
		public int Height { get; }
		public bool Transparent { get; }
		public IntPtr TextureHandle => IntPtr.Zero;
		public bool IsDisposed { get; private set; }

		public static BitmapData FromFile(string path)
		{
			if (!File.Exists(path))
				return null;
			var header = new byte[24];
			using (var stream = File.OpenRead(path))
				if (stream.Read(header, 0, header.Length) < header.Length || header[1] != (byte)'P' || header[2] != (byte)'N' || header[3] != (byte)'G')
					return null;
			return new BitmapData(BigEndian(header, 16), BigEndian(header, 20));
		}

		public static Task<BitmapData> FromFileAsync(string path) => Task.FromResult(FromFile(path));

		private static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

		public void Draw(DisplayObject source, Matrix matrix = default) { }

		public void Clear() { }

		public void Dispose() => IsDisposed = true;
	}
}
