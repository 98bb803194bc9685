/*
 * Forwards game events to the Singular module: finished levels, in-app purchases and push device
 * tokens. Handlers are subscribed in OnStart and removed in OnStop. Each handler first refreshes
 * the identifier with the custom user id before it sends data. Initialize starts the module only
 * when the Singular feature is enabled, but the handlers themselves do not check that flag.
 */
using Game.Components.Notifications;
using Game.Scripts.Events;
using Game.Tracking;
using Game.Tutorials;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Newtonsoft.Json.Linq;

namespace Game.Components.Singular
{
    [FastAccess]
    public class GameSingularModule : Component
    {
        /// <summary>
        /// Both properties look the system up again on every access rather than caching it.
        /// </summary>
        private SingularModule SingularModule => GameApplication.Instance.GetSystem<SingularModule>();

        private Ixtarex.CaptainPlanet.CaptainPlanet CaptainPlanet => GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();

        #region Public methods

        public override void OnStart()
        {
            GameApplication.Instance.GetSystem<IAPManager>().OnIapPackPurchased += OnIapPackPurchased;
            EventManager manager = World.GetGlobalComponent<EventManager>();
            manager.OnLevelFinished += OnLevelFinished;

            NativeNotificationSystem.Instance.DeviceTokenReceived += OnDeviceTokenReceived;
        }

        public override void OnStop()
        {
            GameApplication.Instance.GetSystem<IAPManager>().OnIapPackPurchased -= OnIapPackPurchased;
            EventManager manager = World.GetGlobalComponent<EventManager>();
            manager.OnLevelFinished -= OnLevelFinished;

            NativeNotificationSystem.Instance.DeviceTokenReceived -= OnDeviceTokenReceived;
        }

        /// <summary>
        /// This is separate from OnStart, so the module starts only when other code calls
        /// Initialize.
        /// </summary>
        public void Initialize()
        {
            if (Features.IsSingularEnabled())
            {
                SingularModule.Initialize(GetCustomUserId());
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// GDID is preferred. If it is null or empty, HDIDFV is used instead.
        /// </summary>
        private string GetCustomUserId()
        {           
            var gdid = CaptainPlanet.GDID;           
            return (string.IsNullOrEmpty(gdid)) ? CaptainPlanet.HDIDFV : gdid;
        }

        private void OnLevelFinished(object sender, LevelFinishedEventArgs e)
        {
            SingularModule.SetIdentifier(GetCustomUserId());
            // The player's progress, as a string, is sent as the argument of a "LevelUp" event.
            var progress = TrackingHelperFunctions.GetPlayerProgress().ToString() ?? "N/A";
            SingularModule.SendEventArgs("LevelUp", progress);
        }

        private void OnIapPackPurchased(IapTransactionInfo info)
        {
            SingularModule.SetIdentifier(GetCustomUserId());

            string verificationCertificate = GetCurrentStoreCertificate(info);
            // Null text fields are replaced with "N/A", while pricePaid and transactionSku are
            // passed as they are.
            SingularModule.SendCustomRevenue("iap_custom",
                                             info.contentCurrencyCode ?? "N/A",
                                             info.pricePaid,
                                             info.transactionSku,
                                             info.transactionId ?? "N/A",
                                             verificationCertificate ?? "N/A",
                                             info.storeSignature ?? "N/A");
        }

        private void OnDeviceTokenReceived(object sender, string token)
        {
            // Empty or whitespace tokens are ignored, and the identifier is not refreshed in that
            // case.
            if (!string.IsNullOrWhiteSpace(token))
            {
                SingularModule.SetIdentifier(GetCustomUserId());
                SingularModule.SetFCMDeviceToken(token);
            }
        }

        /// <summary>
        /// Android reports the encoded certificate, and every other platform reports the decrypted
        /// one.
        /// </summary>
        private string GetCurrentStoreCertificate(IapTransactionInfo info)
        {
            return PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android ? info.encodedStoreCertificate : info.decryptedStoreCertificate;
        }

        #endregion
    }
}
