// Stand-in for the Ixtarex engine's native file layer over the data paths (native engine library absent).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
	public static class NativeFileSystem
	{
		public static IntPtr OpenFile(string path, int openMode)
		{
			try
			{
				Stream stream;
				if (openMode == 0)
				{
					var asset = AssetStream.OpenRead(path, false);
					if (!asset.IsOpen)
						return IntPtr.Zero;
					stream = asset;
				}
				else
					stream = SaveStream.OpenWrite(path);
				return GCHandle.ToIntPtr(GCHandle.Alloc(stream));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
			{
				return IntPtr.Zero;
			}
		}

		public static void CloseFile(IntPtr file)
		{
			if (file == IntPtr.Zero)
				return;
			var handle = GCHandle.FromIntPtr(file);
			(handle.Target as Stream)?.Dispose();
			handle.Free();
		}

		internal static Stream GetStream(IntPtr file) => file == IntPtr.Zero ? null : GCHandle.FromIntPtr(file).Target as Stream;
	}

	public static class NativeFile
	{
		public static unsafe int Read(IntPtr file, IntPtr buffer, uint size)
		{
			try
			{
				var stream = NativeFileSystem.GetStream(file);
				return stream == null ? -1 : stream.Read(new Span<byte>((void*)buffer, (int)size));
			}
			catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException)
			{
				return -1;
			}
		}

		public static unsafe int Write(IntPtr file, IntPtr buffer, uint size)
		{
			try
			{
				var stream = NativeFileSystem.GetStream(file);
				if (stream == null || !stream.CanWrite)
					return -1;
				stream.Write(new ReadOnlySpan<byte>((void*)buffer, (int)size));
				return (int)size;
			}
			catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException)
			{
				return -1;
			}
		}

		public static int Seek(IntPtr file, int offset, int seekMode)
		{
			try
			{
				var stream = NativeFileSystem.GetStream(file);
				if (stream == null || !stream.CanSeek)
					return -1;
				stream.Seek(offset, seekMode == 1 ? SeekOrigin.Current : seekMode == 2 ? SeekOrigin.End : SeekOrigin.Begin);
				return 0;
			}
			catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException || e is ArgumentException)
			{
				return -1;
			}
		}

		public static int Tell(IntPtr file)
		{
			try
			{
				var stream = NativeFileSystem.GetStream(file);
				return stream == null ? -1 : (int)stream.Position;
			}
			catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException)
			{
				return -1;
			}
		}

		public static int GetSize(IntPtr file)
		{
			try
			{
				var stream = NativeFileSystem.GetStream(file);
				return stream == null ? 0 : (int)stream.Length;
			}
			catch (Exception e) when (e is IOException || e is NotSupportedException || e is ObjectDisposedException)
			{
				return 0;
			}
		}
	}
}
