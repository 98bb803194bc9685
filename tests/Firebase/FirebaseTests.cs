/*
 * Exercises the Firebase wrappers after TestApp.Start(). It builds a long link with every
 * parameter and a short link, and records logs, keys, a user id and an exception. It checks that
 * engine errors reach the crash log only while collection is enabled, and that an app keeps its
 * options. Each crash-log test writes a fresh GUID marker and looks for it, so text left by
 * earlier runs cannot satisfy the assertions.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Ixtarex.Firebase.App;
using Ixtarex.Firebase.Crashlytics;
using Ixtarex.Firebase.DynamicLinks;
using Xunit;

namespace Tests.Firebase
{
	/// <summary>
	/// The Firebase parts as the start joins them: the default app of FirebaseAppManager, the FirebaseCrashlytics
	/// singleton the game code logs through, and dynamic links built on the default app, over the three native stand-ins.
	/// The crash-report stand-in appends to crashlytics.log in the data folder.
	/// </summary>
	public class FirebaseTests
	{
		/// <summary>
		/// Returns an empty string when the log file is not there yet, so the Contains checks fail
		/// instead of throwing.
		/// </summary>
		static string CrashLog => File.Exists(Path.Combine(TestApp.DataPath, "crashlytics.log")) ? File.ReadAllText(Path.Combine(TestApp.DataPath, "crashlytics.log")) : "";

		/// <summary>
		/// The app is started and the dynamic-links manager initialised before any builder is made.
		/// The deep link holds a space so its encoding can be checked.
		/// </summary>
		static DynamicLinkBuilder NewBuilder()
		{
			TestApp.Start();
			FirebaseDynamicLinksManager.Instance.Init();
			// The first argument comes back as the apn parameter and the second as ibi.
			return new DynamicLinkBuilder("com.example.tiles", "com.example.tiles.ios")
			{
				Link = new Uri("https://example.com/gift?templateId=42&matcher=a b"),
				Domain = "tiles.example.page.link",
			};
		}

		[Fact]
		public void ADynamicLinkBuiltFromItsParametersHasThemAll()
		{
			using (var builder = NewBuilder())
			{
				builder.AndroidParameters.FallbackUrl = new Uri("https://example.com/android");
				builder.AndroidParameters.MinimumVersion = 12;
				builder.iOSParameters.AppStoreId = "123456789";
				builder.iOSParameters.MinimumVersion = "2.1";
				builder.iOSParameters.CustomScheme = "tiles";
				builder.GoogleAnalyticsParameters.Source = "inbox";
				builder.GoogleAnalyticsParameters.Medium = "gift";
				builder.GoogleAnalyticsParameters.Campaign = "winter";
				builder.iTunesConnectAnalyticsParameters.ProviderToken = "pt-7";
				builder.NavigationInfoParameters.ForcedRedirectEnabled = true;
				builder.SocialMetaTagParameters.Title = "A gift for you";
				builder.SocialMetaTagParameters.ImageUrl = new Uri("https://example.com/gift.png");
				builder.OtherPlatformParameters.FallbackUrl = new Uri("https://example.com/other");

				// BuildLink gives the long link, with the domain as host and each setting as a
				// query pair. link is the deep link with its space as %20. apn, afl and amv are
				// Android, and ibi, isi, imv and ius are iOS. The utm_ pairs carry the analytics
				// settings. pt is the provider token, and efr is forced redirect with true as 1.
				// st and si are the social tags, and ofl is the other-platform fallback.
				var link = new Uri(builder.BuildLink());
				var query = HttpUtility.ParseQueryString(link.Query);

				Assert.Equal("https", link.Scheme);
				Assert.Equal("tiles.example.page.link", link.Host);
				Assert.Equal("https://example.com/gift?templateId=42&matcher=a%20b", query["link"]);
				Assert.Equal("com.example.tiles", query["apn"]);
				Assert.Equal("https://example.com/android", query["afl"]);
				Assert.Equal("12", query["amv"]);
				Assert.Equal("com.example.tiles.ios", query["ibi"]);
				Assert.Equal("123456789", query["isi"]);
				Assert.Equal("2.1", query["imv"]);
				Assert.Equal("tiles", query["ius"]);
				Assert.Equal("inbox", query["utm_source"]);
				Assert.Equal("gift", query["utm_medium"]);
				Assert.Equal("winter", query["utm_campaign"]);
				Assert.Equal("pt-7", query["pt"]);
				Assert.Equal("1", query["efr"]);
				Assert.Equal("A gift for you", query["st"]);
				Assert.Equal("https://example.com/gift.png", query["si"]);
				Assert.Equal("https://example.com/other", query["ofl"]);
			}
		}

		[Fact]
		public async Task AShortLinkRequestReportsItsError()
		{
			using (var builder = NewBuilder())
			{
				builder.SocialMetaTagParameters.Title = "A gift for you";
				// The short-link request is expected to end with null. The ten-second WaitAsync
				// bounds the test if no answer comes.
				var shortLink = await builder.BuildShortLink(DynamicLinkPathLength.Short).WaitAsync(TimeSpan.FromSeconds(10));
				Assert.Null(shortLink);
			}
		}

		[Fact]
		public void ARecordedExceptionAndALogLineReachTheCrashReportLog()
		{
			TestApp.Start();
			var crashlytics = FirebaseCrashlytics.Instance;
			string marker = Guid.NewGuid().ToString("N");

			crashlytics.Log("Level Onstarted " + marker);
			crashlytics.SetCustomKey("Level " + marker, "Beach_01");
			crashlytics.SetUserId("user-" + marker);
			try
			{
				throw new InvalidOperationException("tile lost " + marker, new ArgumentException("no cluster"));
			}
			catch (Exception e)
			{
				// The log line must join the outer and inner messages with " | ", and the log must
				// also contain this test method's name.
				crashlytics.RecordException(e);
			}

			string log = CrashLog;
			Assert.Contains("[log] Level Onstarted " + marker, log);
			Assert.Contains("[key] Level " + marker + " = Beach_01", log);
			Assert.Contains("[user] user-" + marker, log);
			Assert.Contains("[exception] tile lost " + marker + " | no cluster", log);
			Assert.Contains(nameof(ARecordedExceptionAndALogLineReachTheCrashReportLog), log);
		}

		[Fact]
		public void AnErrorOfTheEngineLogReachesTheCrashReportLogOnceCollectionIsOn()
		{
			TestApp.Start();
			var crashlytics = FirebaseCrashlytics.Instance;
			string marker = Guid.NewGuid().ToString("N");
			// Collection is on only around the first error and is switched off in finally. So the
			// later "after" error must not appear in the log.
			crashlytics.SetCrashlyticsCollectionEnabled(true);
			try
			{
				// An engine error carrying an exception must produce its message line, a "Message
				// :" line with the exception's text, and an exception entry.
				Ixtarex.Log.Err("save failed " + marker, "Test", new IOException("disk full " + marker));
			}
			finally
			{
				crashlytics.SetCrashlyticsCollectionEnabled(false);
			}
			Ixtarex.Log.Err("after " + marker, "Test");

			string log = CrashLog;
			Assert.Contains("[log] save failed " + marker, log);
			Assert.Contains("[log] Message : disk full " + marker, log);
			Assert.Contains("[exception] disk full " + marker, log);
			Assert.DoesNotContain("after " + marker, log);
		}

		[Fact]
		public void TheOptionsGivenToAnAppAreKeptAndReadBack()
		{
			TestApp.Start();
			// The options are built from the app id and sender id and disposed after Init. The
			// app's options are then read back through a new wrapper, with ApiKey null because it
			// was never given.
			using (var options = new FirebaseOptions(FirebaseOptions.FromGoogleAppID("1:1234:android:abcd", "1234")))
			{
				FirebaseAppManager.Instance.Init(options, "tests");
			}
			var app = FirebaseAppManager.Instance["tests"];
			Assert.Equal("tests", app.Name);
			using (var readBack = new FirebaseOptions(app.Options))
			{
				Assert.Equal("1:1234:android:abcd", readBack.GoogleAppID);
				Assert.Equal("1234", readBack.GcmSenderID);
				Assert.Null(readBack.ApiKey);
			}
			// Setting DataCollectionDefaultEnabled to false must read back false.
			app.DataCollectionDefaultEnabled = false;
			Assert.False(app.DataCollectionDefaultEnabled);
			Assert.True(FirebaseAppManager.Instance.IsInitialized("tests"));
			// The logger level is only set; nothing here reads it back.
			FirebaseConfiguration.LoggerLevel = FirebaseConfiguration.E_FIRLoggerLevel.Debug;
		}
	}
}
