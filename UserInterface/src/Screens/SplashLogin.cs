/*
 * Runs a social-network login from a splash screen: an internet check gates it, audio is muted
 * meanwhile, and listeners hear of the early start, the internet failure or the finish.
 */
namespace UserInterface.Screens
{
    using System;
    using System.Threading.Tasks;
    using Game.Online;
    using Game.Tutorials;
    using Ixtarex.CaptainPlanet;
    using static Ixtarex.CaptainPlanet.SocialManager;
    using Ixtarex.Engine;

 

    public class SplashLogin
    {
        private SocialManager SocialManager => GameApplication.Instance.GetSystem<SocialManager>();
        public Action OnLoginFinished = null;
        public Action OnLoginEarlyStarted;
        public Action OnLoginEarlyFailed;
        readonly InfoAudio audio = new InfoAudio(true);

        public SNSType SnsType;

        /// <summary>
        /// Being async void, callers cannot await this or catch its exceptions; the outcome arrives
        /// only through the Action fields.
        /// </summary>
        public async void StartLogin()
        {
            await NoInternetHandler.HandleNoInternet(OnHandleInternetSuccess, OnHandleInternetFail);
        }

        void OnHandleInternetSuccess()
        {
            // When SNS is not allowed, nothing further happens and no event is raised.
            if (Features.IsSNSAllowed())
            {
                audio.TurnOff();
                OnLoginEarlyStarted?.Invoke();

                // Subscribed just before Login; LoginFinished removes it again, so repeated logins
                // don't stack handlers.
                SocialManager.OnLoginFinished += LoginFinished;
                SocialManager.Login(SnsType);
            }
        }

        private void OnHandleInternetFail()
        {
            OnLoginEarlyFailed?.Invoke();
        }
        
        private void LoginFinished(SNSType obj)
        {
            audio.TurnOn();
            SocialManager.OnLoginFinished -= LoginFinished;
            OnLoginFinished?.Invoke();
        }

        private async Task<bool> IsInternetAvailableAsync()
        {
            FlashTools.DisableUiInput(true);
            bool isInternetAvailable = await EasyOnlineComponent.IsInternetAvailable();
            FlashTools.DisableUiInput(false);
            return isInternetAvailable;
        }
    }
}
