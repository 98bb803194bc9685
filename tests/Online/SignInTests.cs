using Game.Scripts.Events;
using Ixtarex.CaptainPlanet;
using Xunit;

namespace Tests.Online
{
	public class SignInTests
	{
		// The Splash's connect button logs in through the social manager (SplashLogin, after its internet check) and waits for
		// the account linker to finish; a sign-in that gives no credential ends it without linking, which the Splash reports.
		[Fact]
		public void ASignInThatGivesNoCredentialEndsTheAccountLinkingWithoutAnAccount()
		{
			var app = TestApp.Start();
			var events = app.World.GetGlobalComponent<EventManager>();
			var social = app.GetSystem<SocialManager>();
			SocialManager.SNSType? finished = null;
			System.Action<SocialManager.SNSType> onFinished = type => finished = type;
			events.OnAccountLinkerFinished += onFinished;
			try
			{
				// The Splash asks for the account linker before the login (OnLoginSuccess).
				app.World.GetGlobalComponent<global::Game.Online.AccountLinker>();
				TestApp.Tick();
				social.Login(SocialManager.SNSType.Facebook);
				for (int i = 0; i < 20 && finished == null; i++)
					TestApp.Tick();

				Assert.Equal(SocialManager.SNSType.Facebook, finished);
				Assert.False(social.GetFederationCredential(SocialManager.SNSType.Facebook).Valid);
			}
			finally
			{
				events.OnAccountLinkerFinished -= onFinished;
			}
		}
	}
}
