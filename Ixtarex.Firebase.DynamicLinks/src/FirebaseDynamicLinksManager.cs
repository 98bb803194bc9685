/*
 * Keeps one lazily created manager that, on Init, makes sure the default app is initialized and
 * then builds a dynamic links instance from it. ForwardPendingDynamicLinks pulls links from the
 * native library, wraps each pointer in PendingDynamicLinkData and raises OnNewDynamicLink.
 * DeletePendingDynamicLink passes a native link pointer back to the library.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Firebase.App;

namespace Ixtarex.Firebase.DynamicLinks
{
    /// <summary>
    /// Process-wide owner of the dynamic links instance of the default app; hands links received
    /// by the native side to OnNewDynamicLink.
    /// </summary>
    public class FirebaseDynamicLinksManager
    {
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseDynamicLinksManager_GetPendingDynamicLink();

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseDynamicLinksManager_DeletePendingDynamicLink(IntPtr nativePendingDynamicLinkData);

        /// <summary>
        /// With Lazy's default mode, the first read of Instance creates the single manager, once
        /// even across threads.
        /// </summary>
        private static readonly Lazy<FirebaseDynamicLinksManager> instance = new Lazy<FirebaseDynamicLinksManager>(() => new FirebaseDynamicLinksManager());
        public static FirebaseDynamicLinksManager Instance { get { return instance.Value; } }

        public event DynamicLinkBuilder.OnNewDynamicLinkDelegate OnNewDynamicLink;

        public FirebaseDynamicLinks DynamicLinksInstance { get; private set; }

        private FirebaseDynamicLinksManager()
        {
        }

        public void Init()
        {
            // A repeated Init returns here, so the instance is built only once.
            if (DynamicLinksInstance != null)
                return;
            if (!FirebaseAppManager.Instance.IsInitialized())
            {
                FirebaseAppManager.Instance.Init();
            }
            DynamicLinksInstance = new FirebaseDynamicLinks(FirebaseAppManager.Instance.DefaultInstance);
        }

        /// <summary>
        /// Hands every link the native side holds to the current subscribers; nothing is handed
        /// over when forward is false.
        /// </summary>
        public void ForwardPendingDynamicLinks(bool forward)
        {
            if (!forward)
                return;
            IntPtr nativeLink;
            // The loop asks again until the native side returns IntPtr.Zero.
            while ((nativeLink = FirebaseDynamicLinksManager_GetPendingDynamicLink()) != IntPtr.Zero)
            {
                var link = new PendingDynamicLinkData(nativeLink);
                // With no subscribers the link is still wrapped, and the loop goes on without
                // handing it to anyone.
                OnNewDynamicLink?.Invoke(link);
            }
        }

        public static void DeletePendingDynamicLink(IntPtr nativePendingDynamicLinkData)
        {
            FirebaseDynamicLinksManager_DeletePendingDynamicLink(nativePendingDynamicLinkData);
        }
    }
}
