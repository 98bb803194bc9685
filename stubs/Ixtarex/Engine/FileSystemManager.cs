// Stand-in for the Ixtarex engine's FileSystemManager system (native engine library absent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtarex.Engine
{
	public class FileSystemManager : ISystem
	{
		private string[] dataPaths;

		public FileSystemManager()
		{
			var configured = GameApplication.Instance?.Args?.DataPaths;
			dataPaths = ParseDataPaths(configured);
			setenv("IXTAREX_DATA_PATH", dataPaths[0], 1);
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int setenv(string name, string value, int overwrite);

		internal static FileSystemManager Current => GameApplication.Instance?.GetSystem<FileSystemManager>();

		internal static string[] ParseDataPaths(string configured)
		{
			var paths = (configured ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Trim()).Where(p => p.Length > 0).Select(Path.GetFullPath).ToArray();
			return paths.Length > 0 ? paths : new[] { Directory.GetCurrentDirectory() };
		}

		internal static IReadOnlyList<string> CurrentDataPaths => Current?.dataPaths ?? ParseDataPaths(null);

		public IReadOnlyList<string> DataPaths => dataPaths;
		public string RootPath => dataPaths[0];
		public string DataPath => dataPaths[0];
		public string RootPathLeaf => Path.GetFileName(RootPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		public bool UseObfuscatedFileSystem { get; private set; }

		public void SetUseObfuscatedFileSystem(bool value) => UseObfuscatedFileSystem = value;

		public string GetAbsolutePath(string relativeToDataPath)
		{
			if (string.IsNullOrEmpty(relativeToDataPath))
				return DataPath;
			if (Path.IsPathRooted(relativeToDataPath) && (File.Exists(relativeToDataPath) || Directory.Exists(relativeToDataPath)))
				return Path.GetFullPath(relativeToDataPath);
			var relative = relativeToDataPath.TrimStart('/', '\\');
			foreach (var root in dataPaths)
			{
				var candidate = Path.GetFullPath(Path.Combine(root, relative));
				if (File.Exists(candidate) || Directory.Exists(candidate))
					return candidate;
			}
			return Path.GetFullPath(Path.Combine(DataPath, relative));
		}

		public string GetRelativeToDataPath(string absolutePath)
		{
			if (string.IsNullOrEmpty(absolutePath))
				return absolutePath;
			var full = Path.GetFullPath(absolutePath);
			foreach (var root in dataPaths)
			{
				var relative = Path.GetRelativePath(root, full);
				if (!relative.StartsWith("..") && !Path.IsPathRooted(relative))
					return relative.Replace('\\', '/');
			}
			return full.Replace('\\', '/');
		}

		void ISystem.OnCreate() => Ixtarex.Templates.TemplateManager.Default.OpenFile = path => GlfStream.Exists(path) ? AssetStream.OpenRead(path) : null;
		void ISystem.OnUpdate(double dt) { }
		void ISystem.OnDestroy() { }
	}
}
