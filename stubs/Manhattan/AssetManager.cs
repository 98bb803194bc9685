// Stand-in for the Manhattan asset-manager SDK (outside library absent): reads a table of contents and installs assets from a local folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Manhattan
{
	/// <summary>
	/// Every strategy callback here runs inside a step queued by Post, and steps run only when
	/// Update is called: it takes steps whose owner is absent or unpaused, ownerless ones at top
	/// priority and the rest by descending installation priority, and puts the unrun ones back if a
	/// step throws. Steps posted while Update runs wait for the next call. Initialize loads the
	/// toc.json kept in the installation folder, if present; CheckUpdate reads the source folder's
	/// copy, and SwitchTo saves that copy locally and rebuilds the asset list through Apply.
	/// Terminate clears the queue and stops Update midway.
	/// </summary>
	public delegate bool AssetSelector(Asset asset);

	public enum SchedulingPolicy
	{
		Fifo
	}

	public class ThreadPoolConfiguration
	{
		public static ThreadPoolConfiguration Medium() => new ThreadPoolConfiguration();
	}

	public class DecompressionConfiguration
	{
		public static DecompressionConfiguration High() => new DecompressionConfiguration();
	}

	// The source folder (table of contents and asset files) stands in for the DLC server: the data folder's Server/dlc.
	public class Settings
	{
		public enum ManhattanPrefix
		{
			PromocodeBased
		}

		public ManhattanPrefix Prefix { get; set; }
		public string Platform { get; set; }
		public string ClientId { get; set; }
		public string InstallationFolder { get; set; }
		public string TempFolder { get; set; }
		public string GameVersion { get; set; }
		public string Profile { get; set; }
		public ThreadPoolConfiguration ThreadPoolConfiguration { get; set; }
		public DecompressionConfiguration DecompressionConfiguration { get; set; }
	}

	// toc.json: {"version": 2, "assets": [{"name": "dlc_a", "fileName": "dlc_a_v2.zip", "isMandatory": true}]}
	internal class Toc
	{
		public class Entry
		{
			public string Name { get; set; }
			public string FileName { get; set; }
			public bool IsMandatory { get; set; }
		}

		public uint Version { get; set; }
		public List<Entry> Assets { get; set; } = new List<Entry>();
	}

	public class AssetManager : IDisposable
	{
		public const string TocFileName = "toc.json";
		public const string SourceFolderName = "dlc";

		private readonly DefaultAssetManagerStrategy strategy;
		private readonly List<(Installation owner, Action step)> pending = new List<(Installation, Action)>();
		private readonly List<Asset> assets = new List<Asset>();
		private Settings settings;
		private uint version;
		private bool checkingUpdate;
		private bool terminated;

		public AssetManager(DefaultAssetManagerStrategy strategy)
		{
			this.strategy = strategy;
		}

		internal string SourceFolder =>
			Path.Combine(Path.GetDirectoryName(Ixtarex.Engine.GlfStream.SavePath), "Server", SourceFolderName);

		internal string SourcePath(Asset asset) => Path.Combine(SourceFolder, asset.FileName);
		internal string TempPath(Asset asset) => Path.Combine(settings.TempFolder, asset.FileName);

		public void Initialize(Settings settings)
		{
			this.settings = settings;
			Result result;
			try
			{
				Directory.CreateDirectory(settings.InstallationFolder);
				Directory.CreateDirectory(settings.TempFolder);
				string localToc = Path.Combine(settings.InstallationFolder, TocFileName);
				Toc toc = null;
				result = File.Exists(localToc) ? ReadToc(localToc, out toc) : Result.Ok;
				if (toc != null)
					Apply(toc);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
			{
				result = new Result(ResultCode.InitializationFailed, e.Message);
			}
			if (result.IsSucceeded)
				Post(null, () => strategy.OnInitializationOk(new InitializedContext()));
			else
				Post(null, () => strategy.OnInitializationError(new InitializationErrorContext(result)));
		}

		public void UpdatePandoraURL(string url)
		{
		}

		public bool IsCheckingUpdate() => checkingUpdate;

		public void CheckUpdate()
		{
			checkingUpdate = true;
			Post(null, () =>
			{
				checkingUpdate = false;
				Result result = ReadToc(Path.Combine(SourceFolder, TocFileName), out var toc);
				if (result.IsSucceeded)
					strategy.OnUpdateCheckOk(new UpdateContext(this, toc));
				else
					strategy.OnUpdateCheckError(new UpdateErrorContext(result));
			});
		}

		internal bool IsUpdate(Toc toc) => toc.Version != version;

		internal void SwitchTo(Toc toc) => Post(null, () =>
		{
			uint previousVersion = version;
			try
			{
				File.WriteAllText(Path.Combine(settings.InstallationFolder, TocFileName), JsonConvert.SerializeObject(toc));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				strategy.OnSwitchedToUpdateError(new SwitchedToUpdateErrorContext(new Result(ResultCode.IOError, e.Message)));
				return;
			}
			Apply(toc);
			strategy.OnSwitchedToUpdateOk(new SwitchedToUpdateContext(this, previousVersion));
		});

		internal void CleanUp()
		{
			foreach (string file in Directory.GetFiles(settings.TempFolder))
				File.Delete(file);
			foreach (string file in Directory.GetFiles(settings.InstallationFolder))
				if (Path.GetFileName(file) != TocFileName && !assets.Any(a => a.InstalledFilePath == file))
					File.Delete(file);
		}

		public uint GetVersion() => version;

		public AssetSet GetAssets(AssetSelector selector) => new AssetSet(assets.Where(a => selector(a)));

		public Installation CreateInstallation(SchedulingPolicy policy, AssetSelector selector, DefaultInstallationStrategy installationStrategy)
			=> new Installation(this, GetAssets(selector), installationStrategy);

		internal void Post(Installation owner, Action step)
		{
			lock (pending)
				pending.Add((owner, step));
		}

		public void Update()
		{
			List<(Installation owner, Action step)> ready;
			lock (pending)
			{
				ready = pending.Where(p => p.owner == null || !p.owner.IsPaused)
					.OrderByDescending(p => p.owner?.Priority ?? float.MaxValue).ToList();
				pending.RemoveAll(p => p.owner == null || !p.owner.IsPaused);
			}
			for (int i = 0; i < ready.Count && !terminated; i++)
			{
				try
				{
					ready[i].step();
				}
				catch
				{
					lock (pending)
						pending.InsertRange(0, ready.Skip(i + 1));
					throw;
				}
			}
		}

		public void Terminate()
		{
			terminated = true;
			lock (pending)
				pending.Clear();
		}

		public bool IsTerminated() => terminated;

		public void Dispose() => Terminate();

		private static Result ReadToc(string path, out Toc toc)
		{
			toc = null;
			if (!File.Exists(path))
				return new Result(ResultCode.TocNotFound, "Table of contents not found: " + path);
			try
			{
				toc = JsonConvert.DeserializeObject<Toc>(File.ReadAllText(path));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
			{
				return new Result(ResultCode.TocInvalid, e.Message);
			}
			return toc != null ? Result.Ok : new Result(ResultCode.TocInvalid, "Empty table of contents: " + path);
		}

		private void Apply(Toc toc)
		{
			version = toc.Version;
			assets.Clear();
			foreach (var entry in toc.Assets)
			{
				var asset = new Asset(entry.Name, entry.FileName, entry.IsMandatory, Path.Combine(settings.InstallationFolder, entry.FileName));
				var file = new FileInfo(asset.IsInstalled ? asset.InstalledFilePath : SourcePath(asset));
				asset.SizeInBytes = file.Exists ? (ulong)file.Length : 0UL;
				assets.Add(asset);
			}
		}
	}
}
