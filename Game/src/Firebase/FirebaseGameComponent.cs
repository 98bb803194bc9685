/*
 * Connects Firebase services to the game world. Creation initialises the Firebase app, analytics
 * and crashlytics when the app is not yet initialised. Start subscribes to config dispatch,
 * dynamic links and connection status, and stop removes those same subscriptions. When the config
 * arrives, user ids and collection flags are set from it. Incoming dynamic links are sorted into
 * gift and redirect dictionaries keyed by link; gifts are sent to the server while online and
 * marked handled once the server acknowledges them.
 */
namespace Game.Firebase
{
    using Ixtarex.Aspects;
    using Ixtarex.CaptainPlanet;
    using Ixtarex.Engine;
    using Ixtarex.Firebase.Analytics;
    using Ixtarex.Firebase.Crashlytics;
    using Ixtarex.Firebase.DynamicLinks;
    using Ixtarex.Logs;
    using Ixtarex.Templates;
    using Ixtarex.Util;
    using Game.Online;
    using Game.Scripts.Events;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;
    using Ixtarex.Firebase.App;
    using Ixtarex.Firebase;

    [ComponentSystem(ComponentSystemCreationMode.PASSIVE)]
    public class FirebaseGameComponent : ComponentSystem, IFastAccess
    {
        public ConcurrentDictionary<string, DynamicLinkHolder> DynamicGifts { get; private set; }
            = new ConcurrentDictionary<string, DynamicLinkHolder>();

        public ConcurrentDictionary<string, DynamicLinkHolder> Redirections { get; private set; }
            = new ConcurrentDictionary<string, DynamicLinkHolder>();

        public HashSet<string> PendingGifts = new HashSet<string>();
        /// <summary>
        /// Links whose RPC is still in flight; this stops a second HandleDynamicGift run from
        /// sending the same gift again before the first await returns.
        /// </summary>
        private HashSet<string> claimingGifts = new HashSet<string>();
        private CrashlyticsErrorHandler errorHandler;

        private CaptainPlanet CaptainPlanet => World.GetApplicationSystem<CaptainPlanet>();

        protected override void OnCreate()
        {
            if (!FirebaseAppManager.Instance.IsInitialized())
            {
                FirebaseAppManager.Instance.Init();
                FirebaseAnalytics.Instance.Init();
                FirebaseCrashlytics.Instance.Init();
            }
        }

        public override void OnStart()
        {
            PendingGifts.Clear();
            
            CaptainPlanet.OnHestiaDispatched += HestiaDispatched;
            
            FirebaseDynamicLinksManager.Instance.Init();
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink += HandleDynamicLink;
            // Pending links are forwarded here once and again on every OnUpdate.
            FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(true);

            if (World.GetGlobalComponent<EasyOnlineComponent>() is var easyOnline && easyOnline != null)
            {
                easyOnline.OnConnectionStatusChanged += HandleDynamicGift;
            }
        }
        
        public override void OnUpdate()
        {
            FirebaseDynamicLinksManager.Instance.ForwardPendingDynamicLinks(true);
        }

        public override void OnStop()
        {
            if (World.GetGlobalComponent<EasyOnlineComponent>() is var easyOnline && easyOnline != null)
            {
                easyOnline.OnConnectionStatusChanged -= HandleDynamicGift;
            }
            
            FirebaseDynamicLinksManager.Instance.OnNewDynamicLink -= HandleDynamicLink;

            CaptainPlanet.OnHestiaDispatched -= HestiaDispatched;

            PendingGifts.Clear();
        }

        private void HestiaDispatched(JObject config)
        {
            // Both services use the anonymous credential as their user id, and each collection
            // flag defaults to true when the config or its params entry is missing.
            FirebaseCrashlytics.Instance.SetUserId(CaptainPlanet.AnonymousCredential);
            FirebaseCrashlytics.Instance.SetCrashlyticsCollectionEnabled(IsCrashlyticsEnabled());

            FirebaseAnalytics.Instance.SetUserID(CaptainPlanet.AnonymousCredential);
            FirebaseAnalytics.Instance.SetAnalyticsCollectionEnabled(IsAnalyticsEnabled());

            if (IsCrashlyticsEnabled())
            {
                RegistrateErrorHandler();
            }
        }
        
        private void RegistrateErrorHandler()
        {
            // The handler is installed only once: the current default error handler is kept inside
            // the new handler, which then becomes the default.
            if (errorHandler == null)
            {
                errorHandler = new CrashlyticsErrorHandler()
                {
                    ErrorHandler = TemplateActivator.DefaultErrorHandler,
                    LogException = CaptainPlanet.CrmGameConfig?.SafeGetBool("CrashlyticsErrorHandler") ?? false
                };

                TemplateActivator.DefaultErrorHandler = errorHandler;
            }
        }
        
        private bool IsAnalyticsEnabled()
        {
            return CaptainPlanet.CrmGameConfig?["AnalyticsParams"]?.SafeGetBool("Enable") ?? true;
        }

        private bool IsCrashlyticsEnabled()
        {
            return CaptainPlanet.CrmGameConfig?["CrashlyticsParams"]?.SafeGetBool("Enable") ?? true;
        }

        private void HandleDynamicLink(PendingDynamicLinkData pendingDynamicLink)
        {
            if (pendingDynamicLink == null)
            {
                return;
            }

            // Links that report an exception, and links that carry no link value, are dropped
            // silently.
            if (pendingDynamicLink.exceptionMessage != null || pendingDynamicLink.link == null)
            {
                return;
            }

            var dynamicLink = new DynamicLinkHolder(pendingDynamicLink);

            if (dynamicLink.IsGift())
            {
                // A stored entry for the same link is replaced only after it has been handled, so
                // a repeated link never overwrites a gift that is still unclaimed.
                DynamicGifts.AddOrUpdate(dynamicLink.Data.link, dynamicLink,
                    (key, oldValue) => oldValue.Handled ? dynamicLink : oldValue);
            
                // HandleDynamicGift ignores its argument and reads the live connection status, so
                // passing OFFLINE still claims the gift if the player is online.
                HandleDynamicGift(EasyOnlineComponent.EConnectionStatus.OFFLINE);
            }

            if (dynamicLink.IsRedirect())
            {
                Redirections.AddOrUpdate(dynamicLink.Data.link, dynamicLink,
                    (key, oldValue) => oldValue.Handled ? dynamicLink : oldValue);
                
                // Only the UI callback is raised here; the redirect entry itself stays in
                // Redirections.
                World.GetGlobalComponent<EventManager>()?.UI_HandleDeepLinkRedirect?.Invoke();
            }
        }

        private async void HandleDynamicGift(EasyOnlineComponent.EConnectionStatus connectionStatus)
        {
            if (World.GetGlobalComponent<EasyOnlineComponent>() is var easyOnline && easyOnline != null)
            {
                // Loops over a snapshot, so links added during an await do not disturb the
                // iteration.
                foreach (var kv in DynamicGifts.ToArray())
                {
                    var dynamicLink = kv.Value;
                    // A gift is claimed only while online, only if it is unhandled, and only if
                    // claimingGifts did not already hold the link.
                    if (easyOnline.ConnectionStatus == EasyOnlineComponent.EConnectionStatus.ONLINE && !dynamicLink.Handled
                        && claimingGifts.Add(kv.Key))
                    {
                        try
                        {
                            var ack = await TypedNetworkMessage<string>.SendRPC(ENetworkMessageType.ADD_DEEP_LINK_PAYLOAD, dynamicLink.Data.link, 5_000);
                            // A null acknowledgement leaves the gift unhandled, so a later
                            // connection change or incoming link tries it again.
                            if (ack != null)
                            {
                                dynamicLink.Handled = true;
                            }
                        }
                        finally
                        {
                            // Removing the link in finally frees it for another attempt even when
                            // the RPC throws.
                            claimingGifts.Remove(kv.Key);
                        }
                    }
                }
            }
        }
    }
}
