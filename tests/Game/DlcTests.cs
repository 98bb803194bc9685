using System;
using System.IO;
using System.IO.Compression;
using Game;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Manhattan;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.Game
{
	public class DlcTests : IDisposable
	{
		static int tocVersion = 1;
		static readonly string TocPath = Path.Combine(SourceFolder(), AssetManager.TocFileName);
		readonly string dataToc = File.ReadAllText(TocPath);

		static string SourceFolder() => Path.Combine(TestApp.DataPath, "Server", AssetManager.SourceFolderName);

		// The test's asset joins the data folder's table of contents (the test's copy of it), which is put back afterwards.
		static void PublishToc(string assetName)
		{
			var toc = JObject.Parse(File.ReadAllText(TocPath));
			toc["version"] = ++tocVersion;
			((JArray)toc["assets"]).Add(new JObject { ["name"] = assetName, ["fileName"] = assetName + ".zip" });
			File.WriteAllText(TocPath, toc.ToString());
		}

		public void Dispose()
		{
			File.WriteAllText(TocPath, dataToc);
			foreach (var file in Directory.GetFiles(SourceFolder(), "dlctest*.zip"))
				File.Delete(file);
		}

		static void PublishAsset(string assetName)
		{
			using var zip = ZipFile.Open(Path.Combine(SourceFolder(), assetName + ".zip"), ZipArchiveMode.Create);
			using var writer = new StreamWriter(zip.CreateEntry("DlcTest/" + assetName + ".txt").Open());
			writer.Write(assetName);
		}

		static void TickUntil(Func<bool> done)
		{
			// The download's file work runs off the frames: frames go on (for its continuations) until it is done.
			for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 10;)
			{
				TestApp.Tick();
				System.Threading.Thread.Sleep(1);
			}
			Assert.True(done());
		}

		// The start already asked for the table of contents (at Gaia's initialisation), before this test published it.
		static void UpdateToc(DlcManager dlc)
		{
			dlc.RetryToc();
			TickUntil(() => dlc.TocAvailable.IsCompleted);
			var update = dlc.UpdateToc();
			TickUntil(() => update.IsCompleted);
			Assert.True(update.IsCompletedSuccessfully);
		}

		[Fact]
		public void DownloadInstallsAndMountsAnAssetOfTheLocalToc()
		{
			TestApp.Start();
			var dlc = DlcManager.Instance;
			string name = "dlctest" + Guid.NewGuid().ToString("N");
			PublishToc(name);
			PublishAsset(name);
			UpdateToc(dlc);

			var download = dlc.Download(name);
			TickUntil(() => download.IsCompleted);

			Assert.True(download.IsCompletedSuccessfully);
			Assert.Contains(dlc.GetInstalledDlcs(), a => a.Name == name && File.Exists(a.InstalledFilePath));

			// A pack installed during a run is mounted then.
			Assert.True(dlc.IsDlcMounted(name));
			Assert.True(GlfStream.Exists("DlcTest/" + name + ".txt"));
		}

		[Fact]
		public void AMissingAssetReachesTheErrorCallbackAndFailsTheDownload()
		{
			TestApp.Start();
			var dlc = DlcManager.Instance;
			string name = "dlctest" + Guid.NewGuid().ToString("N");
			PublishToc(name);
			UpdateToc(dlc);

			var console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try {
				var download = dlc.Download(name);
				TickUntil(() => download.IsCompleted);
				Assert.IsType<DlcManager.DlcDownloadFailedException>(download.Exception?.InnerException);
				Assert.Contains($"Error downloading asset {name} with unrecoverable error {(int)ResultCode.AssetNotFound}", output.ToString());
			} finally {
				Console.SetOut(console);
			}
			Assert.False(dlc.IsDlcMounted(name));

			// The game forces the failed download again: it installs once the asset is published.
			PublishAsset(name);
			TickUntil(() => dlc.GetInstalledDlcs().Exists(a => a.Name == name));
		}
	}
}
