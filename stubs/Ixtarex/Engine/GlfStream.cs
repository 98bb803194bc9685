// Stand-in for the Ixtarex engine's file streams over the data paths (native engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Ixtarex.Engine
{
	public class GlfStream : Stream
	{
		private static readonly List<string> zipPaths = new List<string>();
		private readonly Stream inner;

		protected GlfStream(Stream inner)
		{
			this.inner = inner;
		}

		public bool IsOpen => inner != null;

		public static string SavePath => EnsureFolder("Save");
		public static string CachePath => EnsureFolder("Cache");

		private static string EnsureFolder(string name)
		{
			var path = Path.Combine(FileSystemManager.CurrentDataPaths[0], name);
			Directory.CreateDirectory(path);
			return path;
		}

		internal static string Relative(string path) => (path ?? "").Replace('\\', '/').TrimStart('/');

		internal static string FindFile(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			if (Path.IsPathRooted(path) && File.Exists(path))
				return path;
			var relative = Relative(path);
			foreach (var root in FileSystemManager.CurrentDataPaths)
			{
				var candidate = Path.Combine(root, relative);
				if (File.Exists(candidate))
					return candidate;
			}
			return null;
		}

		private static ZipArchiveEntry FindZipEntry(string path, out ZipArchive archive)
		{
			var relative = Relative(path);
			lock (zipPaths)
			{
				foreach (var zip in zipPaths)
				{
					if (!File.Exists(zip))
						continue;
					var candidate = ZipFile.OpenRead(zip);
					var entry = candidate.GetEntry(relative);
					if (entry != null)
					{
						archive = candidate;
						return entry;
					}
					candidate.Dispose();
				}
			}
			archive = null;
			return null;
		}

		public static bool Exists(string path)
		{
			if (FindFile(path) != null)
				return true;
			var entry = FindZipEntry(path, out var archive);
			archive?.Dispose();
			return entry != null;
		}

		public static void InvalidateExistsCache(string path = null) { }

		public static void AddZipPath(string path)
		{
			lock (zipPaths)
				if (!zipPaths.Contains(path))
					zipPaths.Add(path);
		}

		public static void RemoveZipPath(string path)
		{
			lock (zipPaths)
				zipPaths.Remove(path);
		}

		public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, bool recursive)
		{
			var relative = Relative(path);
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			var result = new List<string>();
			foreach (var root in FileSystemManager.CurrentDataPaths)
			{
				var folder = Path.Combine(root, relative);
				if (!Directory.Exists(folder))
					continue;
				foreach (var file in Directory.EnumerateFiles(folder, searchPattern, option))
				{
					var name = "/" + Path.GetRelativePath(root, file).Replace('\\', '/');
					if (!result.Contains(name))
						result.Add(name);
				}
			}
			return result;
		}

		protected static Stream OpenReadInner(string path)
		{
			var file = FindFile(path);
			if (file != null)
				return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			var entry = FindZipEntry(path, out var archive);
			if (entry == null)
				return null;
			var memory = new MemoryStream();
			using (archive)
			using (var source = entry.Open())
				source.CopyTo(memory);
			memory.Position = 0;
			return memory;
		}

		protected static Stream OpenWriteInner(string folder, string path)
		{
			var full = Path.Combine(folder, Relative(path));
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			return new FileStream(full, FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public void Write(string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text ?? "");
			Write(bytes, 0, bytes.Length);
		}

		public override bool CanRead => inner != null && inner.CanRead;
		public override bool CanSeek => inner != null && inner.CanSeek;
		public override bool CanWrite => inner != null && inner.CanWrite;
		public override long Length => inner?.Length ?? 0;

		public override long Position
		{
			get => inner?.Position ?? 0;
			set { if (inner != null) inner.Position = value; }
		}

		public override void Flush() => inner?.Flush();
		public override int Read(byte[] buffer, int offset, int count) => inner?.Read(buffer, offset, count) ?? 0;
		public override long Seek(long offset, SeekOrigin origin) => inner?.Seek(offset, origin) ?? 0;
		public override void SetLength(long value) => inner?.SetLength(value);

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (inner == null)
				throw new IOException("Stream is not open.");
			inner.Write(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner?.Dispose();
			base.Dispose(disposing);
		}
	}

	public class AssetStream : GlfStream
	{
		private AssetStream(Stream inner) : base(inner) { }

		public static AssetStream OpenRead(string path, bool throwIfMissing = true)
		{
			var inner = OpenReadInner(path);
			if (inner == null && throwIfMissing)
				throw new FileNotFoundException($"Asset \"{path}\" not found.", path);
			return new AssetStream(inner);
		}

		public static byte[] ReadAllBytes(string path, bool throwIfMissing = true)
		{
			using (var stream = OpenRead(path, throwIfMissing))
			{
				if (!stream.IsOpen)
					return null;
				var memory = new MemoryStream();
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		public static string ReadAllText(string path, bool throwIfMissing = true)
		{
			var bytes = ReadAllBytes(path, throwIfMissing);
			return bytes == null ? null : new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd();
		}
	}

	public class SaveStream : GlfStream
	{
		protected SaveStream(Stream inner) : base(inner) { }

		private static string FullPath(string path) => Path.Combine(SavePath, Relative(path));

		public static SaveStream OpenWrite(string path) => new SaveStream(OpenWriteInner(SavePath, path));

		public static new bool Exists(string path) => File.Exists(FullPath(path));

		public static string ReadAllText(string path)
		{
			var full = FullPath(path);
			return File.Exists(full) ? File.ReadAllText(full) : null;
		}
	}

	public class CacheStream : SaveStream
	{
		private CacheStream(Stream inner) : base(inner) { }

		public static new CacheStream OpenWrite(string path) => new CacheStream(OpenWriteInner(CachePath, path));
	}
}
