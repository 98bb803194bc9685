using System;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Xunit;

namespace Tests.CaptainPlanet
{
	/// <summary>
	/// The online part as the start joins it: its six systems are found by SystemLoader and created with the application;
	/// the tests go through those systems over the NativeCaptainPlanet stand-in.
	/// </summary>
	public class CaptainPlanetTests
	{
		static GameApplication Start() => TestApp.Start();

		[Fact]
		public void TheStartCreatesTheSixSystems()
		{
			var app = Start();
			Assert.NotNull(app.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>());
			Assert.NotNull(app.GetSystem<IAPManager>());
			Assert.NotNull(app.GetSystem<AdsManager>());
			Assert.NotNull(app.GetSystem<SocialManager>());
			Assert.NotNull(app.GetSystem<GLOTManager>());
			Assert.NotNull(app.GetSystem<SingularModule>());
		}

		[Fact]
		public void APurchaseEndsUnpaid()
		{
			var iap = Start().GetSystem<IAPManager>();
			string finishedEntry = null, transactionId = null, message = null;
			int errorCode = 0;
			Action<string, string, int, string, string> onFinished = (entry, ecomm, code, msg, str) =>
			{
				finishedEntry = entry; transactionId = ecomm; errorCode = code; message = string.IsNullOrEmpty(msg) ? str : msg;
			};
			iap.OnTransactionFinished += onFinished;
			try
			{
				Assert.True(iap.BuyIapItem("test.pack.small", 1));
				Assert.Contains("test.pack.small", ActiveTransactions(iap));
				((ISystem)iap).OnUpdate(1.0 / 60.0);
			}
			finally
			{
				iap.OnTransactionFinished -= onFinished;
			}
			Assert.Equal("test.pack.small", finishedEntry);
			Assert.NotEqual(0, errorCode);
			Assert.True(string.IsNullOrEmpty(transactionId));
			Assert.False(string.IsNullOrEmpty(message));
			Assert.DoesNotContain("test.pack.small", ActiveTransactions(iap));
		}

		static string ActiveTransactions(IAPManager iap)
		{
			var handle = iap.GetActiveTransactionEntryIds();
			try { return MoreMarshal.NativeStringToString(handle); }
			finally { MoreMarshal.DestroyNativeString(handle); }
		}

		[Fact]
		public void ATrackingEventReachesTheTrackingLog()
		{
			var app = Start();
			string log = Path.Combine(app.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>().GetDownloadDirectory(), "tracking.log");
			int eventId = 40000 + Environment.ProcessId % 10000;
			app.GetSystem<GLOTManager>().TrackEvent(eventId, new { level = 7, result = "win" });
			app.GetSystem<SingularModule>().SendEventArgs("level_complete", "7");
			string text = File.ReadAllText(log);
			Assert.Contains($"GLOT\t{eventId}\t{{\"level\":7,\"result\":\"win\"}}", text);
			Assert.Contains("Singular\tlevel_complete\t7", text);
		}

		[Fact]
		public async Task AGaiaRequestWithoutServerReportsItsFailure()
		{
			Start();
			GaiaRequest request = await GaiaAsync.GetCredentialList().WaitAsync(TimeSpan.FromSeconds(5));
			Assert.NotEqual(GaiaRequest.GaiaResponse.NONE, request.ResponseCode);
			Assert.Equal(string.Empty, request.Response);
		}

		[Fact]
		public void GaiaInitialisationFastInitialisesTowardsTheLoopbackServer()
		{
			var app = Start();
			var cp = app.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();
			if (app.Settings.GetComponent<CaptainPlanetSettingsComponent>() == null)
				app.Settings.AddComponent<CaptainPlanetSettingsComponent>();
			Ixtarex.CaptainPlanet.CaptainPlanet.ConnectionStatus? status = null;
			Action<Ixtarex.CaptainPlanet.CaptainPlanet.ConnectionStatus, string> onInitialized = (s, banMessage) => status = s;
			cp.OnGaiaInitialized += onInitialized;
			string federationUrl = null;
			Action<string> onFastInitialized = url => federationUrl = url;
			cp.OnGaiaFastInitialized += onFastInitialized;
			// The game's async handlers of this event continue on the application's context (run by frames), as under the host.
			var testContext = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(app.Context);
			try
			{
				cp.ReInitGaia();
				((ISystem)cp).OnUpdate(TestApp.kDeltaTime);
			}
			finally
			{
				cp.OnGaiaInitialized -= onInitialized;
				cp.OnGaiaFastInitialized -= onFastInitialized;
				SynchronizationContext.SetSynchronizationContext(testContext);
			}
			Assert.Equal(Ixtarex.CaptainPlanet.CaptainPlanet.ConnectionStatus.Success, status);
			Assert.Equal("http://127.0.0.1", federationUrl);
			Assert.False(cp.Gaia_IsInitializing());
		}

		[Fact]
		public void EncryptedDataRoundTripsThroughTheStandIn()
		{
			var cp = Start().GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();
			const string json = "{\"lives\":5,\"name\":\"Zoë\"}";
			string encrypted = Read(cp.EncryptData(json));
			Assert.NotEqual(json, encrypted);
			Assert.Equal(json, Read(cp.DecryptData(encrypted)));
			Assert.Equal(string.Empty, Read(cp.DecryptData("not written by the stand-in")));
		}

		static string Read(IntPtr handle)
		{
			try { return MoreMarshal.NativeStringToString(handle); }
			finally { MoreMarshal.DestroyNativeString(handle); }
		}
	}
}
