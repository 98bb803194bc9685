// Stand-in for the Manhattan asset-manager SDK's installation (outside library absent): copies assets from the source folder into the installation folder.
using System;
using System.IO;
using System.Linq;

namespace Manhattan
{
	/// <summary>
	/// Start queues a step on the AssetManager, and each step, run by a later Update, hands on
	/// through the strategy: Next picks the first asset whose file is absent, Download copies it
	/// into the temp folder and adds its size to the progress total, and PostProcess moves it into
	/// place, then calls Next again. Once none is missing, or on Fail, Finish marks the
	/// installation finished and raises OnFinished.
	/// </summary>
	public enum CancellationReason
	{
		None,
		User
	}

	public class ProgressValue
	{
		internal ProgressValue(ulong currentValue)
		{
			CurrentValue = currentValue;
		}

		public ulong CurrentValue { get; }
	}

	public class InstallationProgress
	{
		internal InstallationProgress(ulong downloaded)
		{
			DownloadProgress = new ProgressValue(downloaded);
		}

		public ProgressValue DownloadProgress { get; }
	}

	public class Installation
	{
		public class StartedEventData : EventArgs
		{
			internal StartedEventData(AssetSet context)
			{
				Context = context;
			}

			public AssetSet Context { get; }
		}

		public class ProgressEventData : EventArgs
		{
			internal ProgressEventData(AssetSet context, InstallationProgress progress)
			{
				Context = context;
				Progress = progress;
			}

			public AssetSet Context { get; }
			public InstallationProgress Progress { get; }
		}

		public class FinishedEventData : EventArgs
		{
			internal FinishedEventData(AssetSet context, Result result)
			{
				Context = context;
				Result = result;
			}

			public AssetSet Context { get; }
			public Result Result { get; }
			public CancellationReason CancellationReason { get; } = CancellationReason.None;
			public bool IsCancelled => CancellationReason != CancellationReason.None;
			public bool IsSucceeded => Result.IsSucceeded;
			public bool IsFailed => !IsSucceeded && !IsCancelled;
		}

		public event EventHandler<StartedEventData> OnStarted;
		public event EventHandler<ProgressEventData> OnProgress;
		public event EventHandler<FinishedEventData> OnFinished;

		private readonly AssetManager manager;
		private readonly AssetSet assets;
		private readonly DefaultInstallationStrategy strategy;
		private ulong downloaded;

		internal Installation(AssetManager manager, AssetSet assets, DefaultInstallationStrategy strategy)
		{
			this.manager = manager;
			this.assets = assets;
			this.strategy = strategy;
		}

		public bool IsActive { get; private set; }
		public bool IsPaused { get; private set; }
		public bool IsFinished { get; private set; }
		public bool IsCancelled => false;
		public Result Result { get; private set; } = new Result(ResultCode.Pending, "Not finished");
		internal float Priority { get; private set; }

		public AssetSet GetAssets() => assets;

		public void SetDownloadPriority(float priority) => Priority = priority;

		public void Start()
		{
			if (IsActive || IsFinished)
				return;
			IsActive = true;
			manager.Post(this, () =>
			{
				OnStarted?.Invoke(this, new StartedEventData(assets));
				Next();
			});
		}

		public void Pause()
		{
			if (IsActive)
				IsPaused = true;
		}

		public void Resume() => IsPaused = false;

		private void Next()
		{
			Asset asset = assets.FirstOrDefault(a => !a.IsInstalled);
			if (asset != null)
				strategy.OnReadyForDownload(new AssetReadyForDownloadContext(this, asset));
			else
				Finish(Result.Ok);
		}

		internal void Download(Asset asset) => manager.Post(this, () =>
		{
			strategy.OnDownloadStarted(new AssetDownloadStartedContext(this, asset));
			string source = manager.SourcePath(asset);
			if (!File.Exists(source))
			{
				strategy.OnDownloadError(new AssetDownloadErrorContext(this, asset, new Result(ResultCode.AssetNotFound, "Asset not found: " + source), false));
				return;
			}
			try
			{
				File.Copy(source, manager.TempPath(asset), true);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				strategy.OnDownloadError(new AssetDownloadErrorContext(this, asset, new Result(ResultCode.IOError, e.Message), true));
				return;
			}
			downloaded += (ulong)new FileInfo(source).Length;
			OnProgress?.Invoke(this, new ProgressEventData(assets, new InstallationProgress(downloaded)));
			strategy.OnReadyForPostProcess(new AssetReadyForPostProcessContext(this, asset));
		});

		internal void PostProcess(Asset asset) => manager.Post(this, () =>
		{
			try
			{
				File.Move(manager.TempPath(asset), asset.InstalledFilePath, true);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				strategy.OnPostProcessError(new AssetPostProcessErrorContext(this, asset, new Result(ResultCode.IOError, e.Message), !(e is FileNotFoundException)));
				return;
			}
			strategy.OnInstalled(new AssetInstalledContext(this, asset));
			Next();
		});

		internal void Fail(Result result) => manager.Post(this, () => Finish(result));

		private void Finish(Result result)
		{
			IsActive = false;
			IsPaused = false;
			IsFinished = true;
			Result = result;
			OnFinished?.Invoke(this, new FinishedEventData(assets, result));
		}
	}
}
