// Stand-in for the Manhattan asset-manager SDK's strategies and their callback contexts (outside library absent).
namespace Manhattan
{
	/// <summary>
	/// The default strategies switch whenever the checked version differs, download and
	/// post-process each ready asset, and fail the installation on any download or post-process
	/// error, whatever IsErrorRecoverable reports. Download, PostProcess, Retry, Fail and SwitchTo
	/// on a context only queue a step for a later AssetManager.Update, while CleanUp deletes at
	/// once every temp file and each installation-folder file but toc.json that no listed asset
	/// uses.
	/// </summary>
	public class DefaultAssetManagerStrategy
	{
		public virtual void OnInitializationOk(InitializedContext context)
		{
		}

		public virtual void OnInitializationError(InitializationErrorContext context)
		{
		}

		public virtual void OnUpdateCheckOk(UpdateContext context)
		{
			if (context.IsUpdate())
				context.SwitchTo();
		}

		public virtual void OnUpdateCheckError(UpdateErrorContext context)
		{
		}

		public virtual void OnSwitchedToUpdateOk(SwitchedToUpdateContext context)
		{
		}

		public virtual void OnSwitchedToUpdateError(SwitchedToUpdateErrorContext context)
		{
		}
	}

	public class DefaultInstallationStrategy
	{
		public virtual void OnReadyForDownload(AssetReadyForDownloadContext context) => context.Download();

		public virtual void OnDownloadStarted(AssetDownloadStartedContext context)
		{
		}

		public virtual void OnReadyForPostProcess(AssetReadyForPostProcessContext context) => context.PostProcess();

		public virtual void OnDownloadError(AssetDownloadErrorContext context) => context.Fail();

		public virtual void OnPostProcessError(AssetPostProcessErrorContext context) => context.Fail();

		public virtual void OnInstalled(AssetInstalledContext context)
		{
		}
	}

	public class InitializedContext
	{
	}

	public class ErrorContext
	{
		internal ErrorContext(Result result)
		{
			Result = result;
		}

		public Result Result { get; }
	}

	public class InitializationErrorContext : ErrorContext
	{
		internal InitializationErrorContext(Result result) : base(result)
		{
		}
	}

	public class UpdateErrorContext : ErrorContext
	{
		internal UpdateErrorContext(Result result) : base(result)
		{
		}
	}

	public class SwitchedToUpdateErrorContext : ErrorContext
	{
		internal SwitchedToUpdateErrorContext(Result result) : base(result)
		{
		}
	}

	public class UpdateContext
	{
		private readonly AssetManager manager;
		private readonly Toc toc;

		internal UpdateContext(AssetManager manager, Toc toc)
		{
			this.manager = manager;
			this.toc = toc;
		}

		public bool IsUpdate() => manager.IsUpdate(toc);

		public void SwitchTo() => manager.SwitchTo(toc);
	}

	public class SwitchedToUpdateContext
	{
		private readonly AssetManager manager;

		internal SwitchedToUpdateContext(AssetManager manager, uint previousVersion)
		{
			this.manager = manager;
			PreviousVersion = previousVersion;
		}

		public uint PreviousVersion { get; }

		public void CleanUp() => manager.CleanUp();
	}

	public class AssetContext
	{
		internal AssetContext(Installation installation, Asset asset)
		{
			Installation = installation;
			Asset = asset;
		}

		internal Installation Installation { get; }
		public Asset Asset { get; }
	}

	public class AssetReadyForDownloadContext : AssetContext
	{
		internal AssetReadyForDownloadContext(Installation installation, Asset asset) : base(installation, asset)
		{
		}

		public void Download() => Installation.Download(Asset);
	}

	public class AssetDownloadStartedContext : AssetContext
	{
		internal AssetDownloadStartedContext(Installation installation, Asset asset) : base(installation, asset)
		{
		}
	}

	public class AssetReadyForPostProcessContext : AssetContext
	{
		internal AssetReadyForPostProcessContext(Installation installation, Asset asset) : base(installation, asset)
		{
		}

		public void PostProcess() => Installation.PostProcess(Asset);
	}

	public class AssetInstalledContext : AssetContext
	{
		internal AssetInstalledContext(Installation installation, Asset asset) : base(installation, asset)
		{
		}
	}

	public class AssetErrorContext : AssetContext
	{
		private readonly bool recoverable;

		internal AssetErrorContext(Installation installation, Asset asset, Result result, bool recoverable) : base(installation, asset)
		{
			Result = result;
			this.recoverable = recoverable;
		}

		public Result Result { get; }

		public bool IsErrorRecoverable() => recoverable;

		public void Fail() => Installation.Fail(Result);
	}

	public class AssetDownloadErrorContext : AssetErrorContext
	{
		internal AssetDownloadErrorContext(Installation installation, Asset asset, Result result, bool recoverable) : base(installation, asset, result, recoverable)
		{
		}

		public void Retry() => Installation.Download(Asset);
	}

	public class AssetPostProcessErrorContext : AssetErrorContext
	{
		internal AssetPostProcessErrorContext(Installation installation, Asset asset, Result result, bool recoverable) : base(installation, asset, result, recoverable)
		{
		}

		public void Retry() => Installation.PostProcess(Asset);
	}
}
