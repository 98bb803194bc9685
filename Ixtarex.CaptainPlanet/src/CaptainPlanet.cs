/*
 * Wraps one native library object as a game system, passing lifecycle, input, language and
 * configuration calls to it through P/Invoke and turning its callbacks back into .NET events and
 * tasks. The constructor creates the native object. ISystem.OnCreate gives it the client
 * identifiers, the game options JSON and an events buffer, then registers static callbacks; a
 * later call to Init starts the individual native subsystems. Each native callback arrives in a
 * static method that finds the live instance through GameApplication.Instance.GetSystem and raises
 * an instance event, and the async InitCompliancy, RegisterCompliancy and InitCMP methods wait on
 * those events through TaskCompletionSource objects. A stashed JSON config kept in HestiaStorage
 * goes to native code, the IAP manager and the CRM table overrides when DispatchHestiaConfig runs,
 * which is allowed only after Init has finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;

namespace Ixtarex.CaptainPlanet
{
    /// <summary>
    /// The attribute names PerformanceOptionSystem as a dependency. ISystem.OnCreate looks that
    /// system up and registers this object as an option provider, and ISystem.OnDestroy removes it
    /// again, so both calls need the system to be present.
    /// </summary>
    [DependsOf(typeof(PerformanceOptionSystem))]
    public class CaptainPlanet : IDisposable, INativeReference, ISystem, IPerformanceOptionProvider
    {
        /// <summary>
        /// Backing field for IsInitialized. It is changed only through the property, so every
        /// change also recomputes CanApplyStashedHestiaConfig.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Holds the storage created by each ISystem.OnCreate, including the one Kill runs, so Kill
        /// gives the system a fresh HestiaStorage. Before the first OnCreate it is null.
        /// </summary>
        private HestiaStorage? hestiaStorage;

        /// <summary>
        /// The delegate signatures must match the native callback types exactly. requestHandle is a
        /// GCHandle converted to IntPtr, and CompleteGaiaRequest turns it back into the
        /// GaiaRequest.
        /// </summary>
        public delegate void GaiaRequestAdapterCallback(IntPtr requestHandle, int responseCode, string responseStr);
        public delegate void GaiaInitializedCallback(ConnectionStatus configStatus, string banMessage);
        public delegate void GaiaFastInitializedCallback(string federationUrl);
        public delegate void UserAliasAvailableCallback(string alias);
        public delegate void IGB_UnreadNewsChangedCallback(int unreadNewsNumber);
        /// <summary>
        /// The bool is marshaled as one byte (I1) rather than the default four-byte Win32 BOOL, so
        /// it lines up with a one-byte native bool.
        /// </summary>
        public delegate void CompliancyCallback(int errorCode, [MarshalAs(UnmanagedType.I1)] bool isAgeGateNeeded);
        public delegate void DidomiCallback();
        public delegate void ATTrackingCallback(InformationTrackingStatus status);
        public delegate void RedirectFromPopupCallback(string action);
        public delegate void IGB_ErrCodeChangedCallback(int errCode);
        public delegate void IGB_ExitCallback();
        public delegate void AutomationEventCallback(string parameters);

        /// <summary>
        /// Raised by the static callback methods further down after they look up this system.
        /// Subscribers get the arguments exactly as native code passed them.
        /// </summary>
        public event Action<ConnectionStatus, string>? OnGaiaInitialized;
        public event Action<string>? OnGaiaFastInitialized;
        public event Action<string>? OnUserAliasAvailable;
        public event Action<int>? OnUnreadNewsChanged;
        public event Action<OfflineStoreData>? OnOfflineStoreLoaded;
        /// <summary>
        /// Private, so only InitCompliancy and RegisterCompliancy attach handlers. Every handler
        /// attached when the callback fires receives it, so two pending calls are completed by the
        /// same native result.
        /// </summary>
        private event Action<int, bool>? OnCompliancyChecked;
        /// <summary>
        /// Private; only InitCMP subscribes, with a handler that removes itself on the first ready
        /// notification.
        /// </summary>
        private event Action? OnDidomiReady;
        public event Action<InformationTrackingStatus>? OnATTrackingStatusChanged;
        public event Action<string>? OnRedirectFromPopup;
        public event Action<JObject>? OnHestiaDispatched;
        public event Action<int>? OnIGBErrCodeChanged;
        /// <summary>
        /// Raised only when CanApplyStashedHestiaConfig actually changes value, not on every stash
        /// update.
        /// </summary>
        public event EventHandler? CanApplyStashedHestiaConfigChanged;
        public event Action<string>? OnAutomationEvent;

        /// <summary>
        /// Address of the native object returned by CaptainPlanet_Construct. IntPtr.Zero means it
        /// has been released, and then INativeReference.Self throws.
        /// </summary>
        [TemplateIgnoreAttribute(true)]
        private IntPtr self;

        /// <summary>
        /// Makes Dispose2 run its body at most once, however many times Dispose is called.
        /// </summary>
        private bool disposed;
        protected event Action? Disposing;

        /// <summary>
        /// When false, CloseHandle leaves the native object alone and self keeps its value.
        /// Destroying the native object is then left to whoever supplied the handle through
        /// InitSelf.
        /// </summary>
        private bool autoDestroy = true;

        /// <summary>
        /// Completes with true the first time a compliancy callback handled by InitCompliancy or
        /// RegisterCompliancy reports that no age gate is needed. It never faults and is never
        /// reset, so RegisterEndPoint waits until that has happened at least once.
        /// </summary>
        public Task<bool> CompliancyInited => compliancyInitedSource.Task;
        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline inside
        /// TrySetResult, which is called from the native callback path.
        /// </summary>
        private TaskCompletionSource<bool> compliancyInitedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Completed by CaptainPlanet_OnGaiaInitialized on the first Gaia-initialized callback,
        /// whatever its ConnectionStatus. RegisterCompliancy awaits it. The source is never
        /// replaced, so once it has completed, later calls do not wait again, even after Kill or
        /// ReInitGaia.
        /// </summary>
        private TaskCompletionSource<bool> gaiaInitializedSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Filled by FillGameOptionsDict and exposed by reference as
        /// IPerformanceOptionProvider.Options. Readers therefore see it cleared and refilled in
        /// place rather than receiving a new dictionary.
        /// </summary>
        private Dictionary<string, object> gameOptionsDict = new Dictionary<string, object>();

        /// <summary>
        /// Native code keeps only function pointers to these callbacks. Holding each delegate in an
        /// instance field keeps it reachable for as long as this object lives, whereas a delegate
        /// passed as a temporary could be garbage-collected while native code still calls it. Every
        /// field points at a static method further down.
        /// </summary>
        private GaiaRequestAdapterCallback GaiaRequestAdapterCallbackDelegate = CompleteGaiaRequest;
        private GaiaInitializedCallback GaiaInitializedCallbackDelegate = GaiaInitialized;
        private GaiaFastInitializedCallback GaiaFastInitializedCallbackDelegate = GaiaFastInitialized;
        private UserAliasAvailableCallback UserAliasAvailableCallbackDelegate = UserAliasAvailable;
        private IGB_UnreadNewsChangedCallback IGB_UnreadNewsChangedCallbackDelegate = IGB_UnreadNewsChanged;
        private CompliancyCallback CompliancyFinishedCallbackDelegate = CompliancyFinishedCallback;
        private DidomiCallback DidomiSDKReadyCallbackDelegate = DidomiSDKReadyCallback;
        private ATTrackingCallback ATTrackingCallbackDelegate = ATTracking;
        private RedirectFromPopupCallback RedirectFromPopupCallbackDelegate = PopUps_RedirectFromPopupCallback;
        private IGB_ErrCodeChangedCallback IGB_ErrCodeCallbackDelegate = IGB_ErrCodeChanged;
        private AutomationEventCallback AutomationEventCallbackDelegate = OnAutomationEventCallback;

        [TemplateIgnoreAttribute(true)]
        IntPtr INativeReference.Self
        {
            // Every instance wrapper reads the handle here. A released or never-set handle
            // therefore surfaces as ObjectDisposedException naming the runtime type, instead of a
            // zero pointer reaching native code.
            get { if (self == IntPtr.Zero) { throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); } return self; }
        }

        /// <summary>
        /// Stores the native address. With autoDestroy false the finalizer is suppressed at once,
        /// because CloseHandle will not destroy that object anyway.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            // Only owned handles are destroyed. Setting self to zero afterwards makes later Self
            // reads throw and prevents a second destruct.
            if (self != IntPtr.Zero && autoDestroy)
            {
                CaptainPlanet_Destruct(self);
                self = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the dispose path with disposing true, then suppresses the finalizer so the warning
        /// in ~CaptainPlanet is not printed for an object that was disposed.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// On the first call only, it raises Disposing when reached from Dispose (disposing true),
        /// releases the native object through CloseHandle, and marks the object disposed. Later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Copies the event into a local so a handler that unsubscribes at the same
                    // moment cannot turn it null between the check and the call.
                    var handler = Disposing;
                    if (handler != null)
                    {
                        handler();
                    }
                }

                CloseHandle();

                disposed = true;
            }
        }

        /// <summary>
        /// Only writes a warning to the console. It calls neither Dispose2 nor CloseHandle, so the
        /// native object is released only through Dispose.
        /// </summary>
        ~CaptainPlanet()
        {
            Console.WriteLine("WARNING: Object of type CaptainPlanet was not disposed");
        }

        /// <summary>
        /// Static because it works on a raw handle; CloseHandle is its only caller here.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Destruct(IntPtr self); 

        /// <summary>
        /// Each set…Callback wrapper below passes the delegate straight to native code together
        /// with the handle. ISystem.OnCreate calls them right after OnCreate_private, handing over
        /// the delegates stored in the fields above.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setGaiaRequestAdapterCallback(IntPtr self, GaiaRequestAdapterCallback callback);
        public void setGaiaRequestAdapterCallback(GaiaRequestAdapterCallback callback)
        {
            CaptainPlanet_setGaiaRequestAdapterCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setGaiaInitializedCallback(IntPtr self, GaiaInitializedCallback callback);
        public void setGaiaInitializedCallback(GaiaInitializedCallback callback)
        {
            CaptainPlanet_setGaiaInitializedCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setGaiaFastInitializedCallback(IntPtr self, GaiaFastInitializedCallback callback);
        public void setGaiaFastInitializedCallback(GaiaFastInitializedCallback callback)
        {
            CaptainPlanet_setGaiaFastInitializedCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setUserAliasAvailableCallback(IntPtr self, UserAliasAvailableCallback callback);
        public void setUserAliasAvailableCallback(UserAliasAvailableCallback callback)
        {
            CaptainPlanet_setUserAliasAvailableCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setUnreadNewsChangedCallback(IntPtr self, IGB_UnreadNewsChangedCallback callback);
        public void setUnreadNewsChangedCallback(IGB_UnreadNewsChangedCallback callback)
        {
            CaptainPlanet_setUnreadNewsChangedCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setCompliancyCallback(IntPtr self, CompliancyCallback callback);
        public void setCompliancyCallback(CompliancyCallback callback)
        {
            CaptainPlanet_setCompliancyCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setDidomiSDKReadyCallback(IntPtr self, DidomiCallback callback);
        public void setDidomiSDKReadyCallback(DidomiCallback callback)
        {
            CaptainPlanet_setDidomiSDKReadyCallback(((INativeReference)this).Self, callback); 
        }

        /// <summary>
        /// The parameter named status is the callback delegate itself, not a status value.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setATTrackingCallback(IntPtr self, ATTrackingCallback status);
        public void setATTrackingCallback(ATTrackingCallback status)
        {
            CaptainPlanet_setATTrackingCallback(((INativeReference)this).Self, status); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setRedirectFromPopupCallback(IntPtr self, RedirectFromPopupCallback callback);
        public void setRedirectFromPopupCallback(RedirectFromPopupCallback callback)
        {
            CaptainPlanet_setRedirectFromPopupCallback(((INativeReference)this).Self, callback);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setIGBExitCallback(IntPtr self, IGB_ExitCallback callback);
        public void setIGBExitCallback(IGB_ExitCallback callback)
        {
            CaptainPlanet_setIGBExitCallback(((INativeReference)this).Self, callback); 
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setIGBOnErrorCallback(IntPtr self, IGB_ErrCodeChangedCallback callback);
        public void setIGBOnErrorCallback(IGB_ErrCodeChangedCallback callback)
        {
            CaptainPlanet_setIGBOnErrorCallback(((INativeReference)this).Self, callback);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_setAutomationEventCallback(IntPtr self, AutomationEventCallback callback);
        public void setAutomationEventCallback(AutomationEventCallback callback)
        {
            CaptainPlanet_setAutomationEventCallback(((INativeReference)this).Self, callback);
        }
        
        /// <summary>
        /// Virtual, so a subclass can create its handle differently and call InitSelf itself, for
        /// example with autoDestroy false.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Construct();
        protected virtual void ConstructNative()
        {
            InitSelf(CaptainPlanet_Construct(), true);
        }

        /// <summary>
        /// Creates the native object at once, so every wrapper can be used as soon as the
        /// constructor returns. Because ConstructNative is virtual, an override runs before any
        /// derived constructor body.
        /// </summary>
        [Ixtarex.Util.Preserve]
        public CaptainPlanet()
        {
            ConstructNative();
        }

        /// <summary>
        /// String parameters go through the custom UTF8StringMarshaler. The events JSON is passed
        /// as a raw pointer plus a byte length rather than as a string, so its bytes reach native
        /// code unchanged.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnCreate_private(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string clientID, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string PID, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string ggi_str, int ggi, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string version, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string igpCode, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string GO2_initialJson, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string GLOTv3_dataPath, IntPtr eventsJson, long eventsJsondataSize);
        protected void OnCreate_private(string clientID, string PID, string ggi_str, int ggi, string version, string igpCode, string GO2_initialJson, string GLOTv3_dataPath, IntPtr eventsJson, long eventsJsondataSize)
        {
            CaptainPlanet_OnCreate_private(((INativeReference)this).Self, clientID, PID, ggi_str, ggi, version, igpCode, GO2_initialJson, GLOTv3_dataPath, eventsJson, eventsJsondataSize);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnDestroy_private(IntPtr self);
        protected void OnDestroy_private()
        {
            CaptainPlanet_OnDestroy_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The one-byte return marshaling matches a native bool; without it the runtime would read
        /// a four-byte BOOL.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_Gaia_private(IntPtr self);
        protected bool Init_Gaia_private()
        {
            return CaptainPlanet_Init_Gaia_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_GLOTv3_private(IntPtr self, IntPtr eventsJson, long eventsJsondataSize);
        protected bool Init_GLOTv3_private(IntPtr eventsJson, long eventsJsondataSize)
        {
            return CaptainPlanet_Init_GLOTv3_private(((INativeReference)this).Self, eventsJson, eventsJsondataSize);
        }


        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_IAP_private(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string win32_fakeBillingFilename, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string iOS_bundleID);
        protected bool Init_IAP_private(string win32_fakeBillingFilename, string iOS_bundleID)
        {
            return CaptainPlanet_Init_IAP_private(((INativeReference)this).Self, win32_fakeBillingFilename, iOS_bundleID);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_PopUps_private(IntPtr self);
        protected bool Init_PopUps_private()
        {
            return CaptainPlanet_Init_PopUps_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// This is a separately exported native entry point with a 0 suffix, which lets the two
        /// managed Init_PopUps_private overloads call different C functions.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_PopUps_private0(IntPtr self, Insets safeAreaInsets);
        protected bool Init_PopUps_private(Insets safeAreaInsets)
        {
            return CaptainPlanet_Init_PopUps_private0(((INativeReference)this).Self, safeAreaInsets);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_CRM_private(IntPtr self);
        protected bool Init_CRM_private()
        {
            return CaptainPlanet_Init_CRM_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Init_InGameBrowser_private(IntPtr self);
        protected bool Init_InGameBrowser_private()
        {
            return CaptainPlanet_Init_InGameBrowser_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InitCompliancy_private(IntPtr self);
        protected void InitCompliancy_private()
        {
            CaptainPlanet_InitCompliancy_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Gender crosses as its int value, so the enum numbering at the end of the class must
        /// match native code.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_RegisterCompliancy_private(IntPtr self, int age, CaptainPlanet.Gender gender);
        protected void RegisterCompliancy_private(int age, CaptainPlanet.Gender gender)
        {
            CaptainPlanet_RegisterCompliancy_private(((INativeReference)this).Self, age, gender);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_IsCMPSupported_private(IntPtr self);
        protected bool IsCMPSupported_private()
        {
            return CaptainPlanet_IsCMPSupported_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Init_CMP_private(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool isEnabled);
        protected void Init_CMP_private([MarshalAs(UnmanagedType.I1)] bool isEnabled)
        {
            CaptainPlanet_Init_CMP_private(((INativeReference)this).Self, isEnabled);
        }

        /// <summary>
        /// Receives the delta time unchanged from ISystem.OnUpdate.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnUpdate_private(IntPtr self, double deltaT);
        protected void OnUpdate_private(double deltaT)
        {
            CaptainPlanet_OnUpdate_private(((INativeReference)this).Self, deltaT);
        }

        /// <summary>
        /// Its result is what ProcessInput and Keyboard_KeyChangedEvent get back from native
        /// back-press handling.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_OnBackPressed_private(IntPtr self);
        protected bool OnBackPressed_private()
        {
            return CaptainPlanet_OnBackPressed_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_IsPopUpShowing_private(IntPtr self);
        protected bool IsPopUpShowing_private()
        {
            return CaptainPlanet_IsPopUpShowing_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnWillResignActive_private(IntPtr self);
        protected void OnWillResignActive_private()
        {
            CaptainPlanet_OnWillResignActive_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnBecameActive_private(IntPtr self);
        protected void OnBecameActive_private()
        {
            CaptainPlanet_OnBecameActive_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnPause_private(IntPtr self);
        protected void OnPause_private()
        {
            CaptainPlanet_OnPause_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnResume_private(IntPtr self);
        protected void OnResume_private()
        {
            CaptainPlanet_OnResume_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Called from ISystem.OnCreate and OnAppResumed with PlatformInfo.DeviceWidth and
        /// DeviceHeight.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnSetDeviceResolution_private(IntPtr self, float w, float h);
        protected void OnSetDeviceResolution_private(float w, float h)
        {
            CaptainPlanet_OnSetDeviceResolution_private(((INativeReference)this).Self, w, h);
        }

        /// <summary>
        /// Receives the whole stash serialized with JObject.ToString in DispatchHestiaConfig.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_DispatchHestiaConfig_private(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string hestiaConfig);
        protected void DispatchHestiaConfig_private(string hestiaConfig)
        {
            CaptainPlanet_DispatchHestiaConfig_private(((INativeReference)this).Self, hestiaConfig);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnLanguageChanged_private(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string languageCode);
        protected void OnLanguageChanged_private(string languageCode)
        {
            CaptainPlanet_OnLanguageChanged_private(((INativeReference)this).Self, languageCode);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_LaunchIGP_private(IntPtr self, int languageIndex);
        protected void LaunchIGP_private(int languageIndex)
        {
            CaptainPlanet_LaunchIGP_private(((INativeReference)this).Self, languageIndex);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_IsInFreemiumIGP_private(IntPtr self);
        protected bool IsInFreemiumIGP_private()
        {
            return CaptainPlanet_IsInFreemiumIGP_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Returns a native string that this class takes ownership of: GetDownloadDirectory
        /// converts it and then destroys it.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_GetPlatformDownloadDirectory_private(IntPtr self);
        protected IntPtr GetPlatformDownloadDirectory_private()
        {
            return CaptainPlanet_GetPlatformDownloadDirectory_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_RequestTrackingAuthorization_private(IntPtr self);
        protected void RequestTrackingAuthorization_private()
        {
            CaptainPlanet_RequestTrackingAuthorization_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_TrackingAuthorizationNeeded_private(IntPtr self);
        protected bool TrackingAuthorizationNeeded_private()
        {
            return CaptainPlanet_TrackingAuthorizationNeeded_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_SetGender(IntPtr self, CaptainPlanet.Gender gender);
        public void SetGender(CaptainPlanet.Gender gender)
        {
            CaptainPlanet_SetGender(((INativeReference)this).Self, gender);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Platform_IsNetworkAvailable_private(IntPtr self);
        protected bool Platform_IsNetworkAvailable_private()
        {
            return CaptainPlanet_Platform_IsNetworkAvailable_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Platform_IsWifiAvailable_private(IntPtr self);
        protected bool Platform_IsWifiAvailable_private()
        {
            return CaptainPlanet_Platform_IsWifiAvailable_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// The Platform string getters return native strings that the matching properties convert
        /// and then destroy.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Platform_GetCountryCode_private(IntPtr self);
        protected IntPtr Platform_GetCountryCode_private()
        {
            return CaptainPlanet_Platform_GetCountryCode_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Platform_GetLanguage_private(IntPtr self);
        protected IntPtr Platform_GetLanguage_private()
        {
            return CaptainPlanet_Platform_GetLanguage_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Platform_GetGeolocation_private(IntPtr self);
        protected IntPtr Platform_GetGeolocation_private()
        {
            return CaptainPlanet_Platform_GetGeolocation_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// Takes native strings made by MoreMarshal.CreateNativeString. ShareFile destroys them as
        /// soon as this call returns, so they are valid only for the duration of the call.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_ShareFile_private(IntPtr self, IntPtr filePath, IntPtr title, IntPtr message, IntPtr description);
        protected void ShareFile_private(IntPtr filePath, IntPtr title, IntPtr message, IntPtr description)
        {
            CaptainPlanet_ShareFile_private(((INativeReference)this).Self, filePath, title, message, description);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Platform_GetHDIDFV_private(IntPtr self);
        protected IntPtr Platform_GetHDIDFV_private()
        {
            return CaptainPlanet_Platform_GetHDIDFV_private(((INativeReference)this).Self);
        }

        /// <summary>
        /// ISystem.OnCreate calls this with the settings component's scope before OnCreate_private
        /// runs.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Gaia_SetAccessTokenScope(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string scope);
        public void Gaia_SetAccessTokenScope(string scope)
        {
            CaptainPlanet_Gaia_SetAccessTokenScope(((INativeReference)this).Self, scope);
        }

        /// <summary>
        /// The Gaia string getters from here on return native strings that the matching properties
        /// copy and destroy.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetPandoraURL_private(IntPtr self);
        protected IntPtr Gaia_GetPandoraURL_private()
        {
            return CaptainPlanet_Gaia_GetPandoraURL_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetFederationURL_private(IntPtr self);
        protected IntPtr Gaia_GetFederationURL_private()
        {
            return CaptainPlanet_Gaia_GetFederationURL_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetAnonymousCredential_private(IntPtr self);
        protected IntPtr Gaia_GetAnonymousCredential_private()
        {
            return CaptainPlanet_Gaia_GetAnonymousCredential_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetAnonymousPassword_private(IntPtr self);
        protected IntPtr Gaia_GetAnonymousPassword_private()
        {
            return CaptainPlanet_Gaia_GetAnonymousPassword_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetAccessToken_private(IntPtr self);
        protected IntPtr Gaia_GetAccessToken_private()
        {
            return CaptainPlanet_Gaia_GetAccessToken_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetFedId_private(IntPtr self);
        protected IntPtr Gaia_GetFedId_private()
        {
            return CaptainPlanet_Gaia_GetFedId_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetShiftedAlias_private(IntPtr self);
        protected IntPtr Gaia_GetShiftedAlias_private()
        {
            return CaptainPlanet_Gaia_GetShiftedAlias_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetGDID_private(IntPtr self);
        protected IntPtr Gaia_GetGDID_private()
        {
            return CaptainPlanet_Gaia_GetGDID_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_Gaia_GetDataCenter_private(IntPtr self);
        protected IntPtr Gaia_GetDataCenter_private()
        {
            return CaptainPlanet_Gaia_GetDataCenter_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_Gaia_IsInitializing(IntPtr self);
        public bool Gaia_IsInitializing()
        {
            return CaptainPlanet_Gaia_IsInitializing(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Gaia_ResetSavedDataCenter(IntPtr self);
        public void Gaia_ResetSavedDataCenter()
        {
            CaptainPlanet_Gaia_ResetSavedDataCenter(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Gaia_SetSavedDataCenter(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string dataCenter);
        public void Gaia_SetSavedDataCenter(string dataCenter)
        {
            CaptainPlanet_Gaia_SetSavedDataCenter(((INativeReference)this).Self, dataCenter);
        }

        /// <summary>
        /// Static and takes no handle, so it can be called before construction or after disposal.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_Gaia_ResetDeviceGLUID();
        public static void Gaia_ResetDeviceGLUID()
        {
            CaptainPlanet_Gaia_ResetDeviceGLUID();
        }

        /// <summary>
        /// Internal; both the location and the data JSON are marshaled as UTF-8.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_CRM_TriggerPointcut(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string location, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string dataJson);
        internal bool CRM_TriggerPointcut(string location, string dataJson)
        {
            return CaptainPlanet_CRM_TriggerPointcut(((INativeReference)this).Self, location, dataJson);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_SetCRMOnlineStatus(IntPtr self, [MarshalAs(UnmanagedType.I1)] bool connected);
        public void SetCRMOnlineStatus([MarshalAs(UnmanagedType.I1)] bool connected)
        {
            CaptainPlanet_SetCRMOnlineStatus(((INativeReference)this).Self, connected);
        }

        /// <summary>
        /// The GameOptions2 getters look an option up by name. FillGameOptionsDict calls them for
        /// each name listed in the settings component.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CaptainPlanet_GameOptions2_GetInt(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string name);
        public int GameOptions2_GetInt(string name)
        {
            return CaptainPlanet_GameOptions2_GetInt(((INativeReference)this).Self, name);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern float CaptainPlanet_GameOptions2_GetFloat(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string name);
        public float GameOptions2_GetFloat(string name)
        {
            return CaptainPlanet_GameOptions2_GetFloat(((INativeReference)this).Self, name);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_GameOptions2_GetBool(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string name);
        public bool GameOptions2_GetBool(string name)
        {
            return CaptainPlanet_GameOptions2_GetBool(((INativeReference)this).Self, name);
        }

        /// <summary>
        /// Returns a raw native string. Inside this class, FillGameOptionsDict converts it with
        /// MoreMarshal.NativeStringToString and then calls MoreMarshal.DestroyNativeString on it.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_GameOptions2_GetString(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string name);
        public IntPtr GameOptions2_GetString(string name)
        {
            return CaptainPlanet_GameOptions2_GetString(((INativeReference)this).Self, name);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_RefreshUnreadNewsNumber(IntPtr self); 
        public void InGameBrowser_RefreshUnreadNewsNumber()
        {
            CaptainPlanet_InGameBrowser_RefreshUnreadNewsNumber(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_ShowCustomerCare(IntPtr self);
        public void InGameBrowser_ShowCustomerCare()
        {
            CaptainPlanet_InGameBrowser_ShowCustomerCare(((INativeReference)this).Self);
        }

        /// <summary>
        /// banType crosses as its int value from the BanType enum below.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_ShowCustomerCareWithBANType(IntPtr self, CaptainPlanet.BanType banType);
        public void InGameBrowser_ShowCustomerCareWithBANType(CaptainPlanet.BanType banType)
        {
            CaptainPlanet_InGameBrowser_ShowCustomerCareWithBANType(((INativeReference)this).Self, banType);
        }
        
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_OpenPage(IntPtr self, CaptainPlanet.IGB_Page page);
        public void InGameBrowser_OpenPage(CaptainPlanet.IGB_Page page)
        {
            CaptainPlanet_InGameBrowser_OpenPage(((INativeReference)this).Self, page);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_OpenURL(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string url);
        public void InGameBrowser_OpenURL(string url)
        {
            CaptainPlanet_InGameBrowser_OpenURL(((INativeReference)this).Self, url);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_InGameBrowser_IsDisplayed(IntPtr self);
        public bool InGameBrowser_IsDisplayed()
        {
            return CaptainPlanet_InGameBrowser_IsDisplayed(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_Close(IntPtr self);
        public void InGameBrowser_Close()
        {
            CaptainPlanet_InGameBrowser_Close(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_InGameBrowser_Update(IntPtr self);
        public void InGameBrowser_Update()
        {
            CaptainPlanet_InGameBrowser_Update(((INativeReference)this).Self);
        }

        /// <summary>
        /// type and status cross as their int values; details is marshaled as UTF-8.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_OnlineFramework_SendConnectivityEvent(IntPtr self, CaptainPlanet.OF_ConnectivityType type, CaptainPlanet.OF_ConnectivityStatus status, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string details);
        public void OnlineFramework_SendConnectivityEvent(CaptainPlanet.OF_ConnectivityType type, CaptainPlanet.OF_ConnectivityStatus status, string details)
        {
            CaptainPlanet_OnlineFramework_SendConnectivityEvent(((INativeReference)this).Self, type, status, details);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_PrivacyPolicy_Remove(IntPtr self);
        public void PrivacyPolicy_Remove()
        {
            CaptainPlanet_PrivacyPolicy_Remove(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CaptainPlanet_GetCompliancyAge(IntPtr self);
        public int GetCompliancyAge()
        {
            return CaptainPlanet_GetCompliancyAge(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern CaptainPlanet.Gender CaptainPlanet_GetCompliancyGender(IntPtr self);
        public CaptainPlanet.Gender GetCompliancyGender()
        {
            return CaptainPlanet_GetCompliancyGender(((INativeReference)this).Self);
        }

        /// <summary>
        /// The restriction crosses as its enum number, so the number, not the member name, decides
        /// what native code checks.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_IsRestrictionPresent(IntPtr self, CaptainPlanet.CompliancyRestriction restriction);
        public bool IsRestrictionPresent(CaptainPlanet.CompliancyRestriction restriction)
        {
            return CaptainPlanet_IsRestrictionPresent(((INativeReference)this).Self, restriction);
        }

        /// <summary>
        /// Called only from RegisterEndPoint, and only after CompliancyInited has completed.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_RegisterEndPoint_private(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string devicetoken);
        protected void RegisterEndPoint_private(string devicetoken)
        {
            CaptainPlanet_RegisterEndPoint_private(((INativeReference)this).Self, devicetoken);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_UnRegisterEndPoint_private(IntPtr self);
        protected void UnRegisterEndPoint_private()
        {
            CaptainPlanet_UnRegisterEndPoint_private(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CaptainPlanet_CMP_ShouldConsentBeCollected(IntPtr self);
        public bool CMP_ShouldConsentBeCollected()
        {
            return CaptainPlanet_CMP_ShouldConsentBeCollected(((INativeReference)this).Self);
        }

        /// <summary>
        /// Returns the raw native pointer; nothing in this method converts or frees it.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_CMP_GetNoticeText(IntPtr self);
        public IntPtr CMP_GetNoticeText()
        {
            return CaptainPlanet_CMP_GetNoticeText(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_CMP_ShowVendors(IntPtr self);
        public void CMP_ShowVendors()
        {
            CaptainPlanet_CMP_ShowVendors(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_CMP_SetUserAgreeToAll(IntPtr self);
        public void CMP_SetUserAgreeToAll()
        {
            CaptainPlanet_CMP_SetUserAgreeToAll(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_CMP_SetUserDisagreeToAll(IntPtr self);
        public void CMP_SetUserDisagreeToAll()
        {
            CaptainPlanet_CMP_SetUserDisagreeToAll(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_CMP_ShowPreferences(IntPtr self);
        public void CMP_ShowPreferences()
        {
            CaptainPlanet_CMP_ShowPreferences(((INativeReference)this).Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaptainPlanet_TestNativeCrash();
        public static void TestNativeCrash()
        {
            CaptainPlanet_TestNativeCrash();
        }

        /// <summary>
        /// EncryptData and DecryptData return raw native pointers without converting them. Unlike
        /// the string properties of this class, nothing here frees them.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_EncryptData(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string dataToEncrypt);
        public IntPtr EncryptData(string dataToEncrypt)
        {
            return CaptainPlanet_EncryptData(((INativeReference)this).Self, dataToEncrypt);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_DecryptData(IntPtr self, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(UTF8StringMarshaler), MarshalCookie = "empty")] string dataToDecrypt);
        public IntPtr DecryptData(string dataToDecrypt)
        {
            return CaptainPlanet_DecryptData(((INativeReference)this).Self, dataToDecrypt);
        }

        /// <summary>
        /// Static and takes no handle, so it can be called without a live instance.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CaptainPlanet_GetBuildDefines();
        public static IntPtr GetBuildDefines()
        {
            return CaptainPlanet_GetBuildDefines();
        }

        /// <summary>
        /// Resets IsInitialized first, which also recomputes CanApplyStashedHestiaConfig, before
        /// the storage is replaced. The same method runs on first start and again inside Kill.
        /// </summary>
        void ISystem.OnCreate()
        {
            IsInitialized = false;

            // Assigning through the property subscribes to StashChanged on the new storage object.
            HestiaStorage = new HestiaStorage();

            // The settings component may be missing. In that case the access token scope is not
            // set, the events buffer is empty, and FillGameOptionsDict leaves the options empty.
            var settingsComponent = GameApplication.Instance.Settings.GetComponent<CaptainPlanetSettingsComponent>();
            if (settingsComponent != null)
            {
                Gaia_SetAccessTokenScope(settingsComponent.AccessTokenScope);
            }

            // Focus and minimize events go straight to native wrappers, while resume goes through
            // OnAppResumed so the resolution is sent again too. ISystem.OnDestroy removes these
            // handlers, so the OnDestroy-then-OnCreate sequence in Kill does not leave them
            // subscribed twice.
            GameApplication.Instance.AppFocusLost += OnWillResignActive_private;
            GameApplication.Instance.AppFocusGained += OnBecameActive_private;
            GameApplication.Instance.AppMinimized += OnPause_private;
            GameApplication.Instance.AppResumed += OnAppResumed;
            OnSetDeviceResolution_private(PlatformInfo.DeviceWidth, PlatformInfo.DeviceHeight);

            // For example, on Android the file used is Config/GameOptions_android.json. If the
            // chosen file does not exist, an empty string is passed as the initial options JSON.
            string gameOptionsPath;
            if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android)
            {
                gameOptionsPath = "Config/GameOptions_android.json";
            }
            else if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Win32)
            {
                gameOptionsPath = "Config/GameOptions_windows.json";
            }
            else
            {
                gameOptionsPath = "Config/GameOptions.json"; // ios and other platforms can use that file.
            }

            byte[] buff;
            // The events file is read only if the settings name a non-empty file that exists.
            // Otherwise a zero-length array is used and a length of 0 is passed.
            if (settingsComponent != null && !string.IsNullOrEmpty(settingsComponent.EventsJsonFilename) && GlfStream.Exists(settingsComponent.EventsJsonFilename))
            {
                buff = AssetStream.ReadAllBytes(settingsComponent.EventsJsonFilename, false);
            }
            else
            {
                buff = new byte[] { };
            }

            // Native code gets an unmanaged copy of the bytes. The copy lives only until
            // FreeHGlobal below, so it is valid only during OnCreate_private.
            IntPtr buffPtr = Marshal.AllocHGlobal(buff.Length);
            Marshal.Copy(buff, 0, buffPtr, buff.Length);

            // ClientID_GGI is sent both as text and as a number. int.Parse throws FormatException
            // if the text is not an integer, and the arguments are evaluated before the native
            // call.
            OnCreate_private(
                GameApplication.Instance.Defs.ClientID,
                GameApplication.Instance.Defs.ClientID_PID,
                GameApplication.Instance.Defs.ClientID_GGI,
                int.Parse(GameApplication.Instance.Defs.ClientID_GGI),
                GameApplication.Instance.Defs.ClientID_Version,
                GameApplication.Instance.Defs.GameCode,
                GlfStream.Exists(gameOptionsPath) ? AssetStream.ReadAllText(gameOptionsPath, false) : "",
                GlfStream.SavePath,
                buffPtr,
                buff.Length);
            // Frees the unmanaged events buffer right after the native call returns.
            Marshal.FreeHGlobal(buffPtr);

            //Set callbacks for gaia
            setGaiaRequestAdapterCallback(GaiaRequestAdapterCallbackDelegate);
            setGaiaInitializedCallback(GaiaInitializedCallbackDelegate);
            setGaiaFastInitializedCallback(GaiaFastInitializedCallbackDelegate);
            setUserAliasAvailableCallback(UserAliasAvailableCallbackDelegate);
            setUnreadNewsChangedCallback(IGB_UnreadNewsChangedCallbackDelegate);
            setCompliancyCallback(CompliancyFinishedCallbackDelegate);
            setDidomiSDKReadyCallback(DidomiSDKReadyCallbackDelegate);
            setATTrackingCallback(ATTrackingCallbackDelegate);
            setRedirectFromPopupCallback(RedirectFromPopupCallbackDelegate);
            setIGBOnErrorCallback(IGB_ErrCodeCallbackDelegate);
            setAutomationEventCallback(AutomationEventCallbackDelegate);

            // Runs after OnCreate_private has received the options JSON, so the per-name lookups
            // query a native object that has already been given it.
            FillGameOptionsDict();

            // Registering as a provider is what exposes gameOptionsDict as Options.
            GameApplication.Instance.GetSystem<PerformanceOptionSystem>().AddProvider(this);
        }

        /// <summary>
        /// Installed as the InputHook callback in Init. Releasing the BACK key or the left mouse
        /// button is forwarded to native back-press handling, and a touchpad finger-up only asks
        /// whether a popup is showing. The returned bool goes back to the hook; any other event
        /// returns false.
        /// </summary>
        private bool ProcessInput(InputEvent inputEvent)
        {
            if (inputEvent is KeyboardEvent keyboardEvent && keyboardEvent.key == InputManager.Key.BACK && keyboardEvent.type == InputManager.InputEventType.KEYBOARD_KEYUP)
            {
                return OnBackPressed_private();
            }

            if (inputEvent is MouseEvent mouseEvent && mouseEvent.button == InputManager.MouseButton.MOUSE_BUTTON_LEFT && mouseEvent.type == InputManager.InputEventType.MOUSE_BUTTONUP)
            {
                return OnBackPressed_private();
            }

            if (inputEvent is TouchPadEvent && inputEvent.type == InputManager.InputEventType.TOUCHPAD_FINGERUP)
                return IsPopUpShowing_private();

            return false;            
        }

        void ISystem.OnUpdate(double dt)
        {
            OnUpdate_private(dt);
        }

        /// <summary>
        /// Leaves the performance option system, tells native code to shut down, then unsubscribes
        /// the app events and disposes the input hook. The native object itself stays alive, since
        /// only Dispose destroys it, which is what lets Kill call OnCreate again on the same
        /// handle.
        /// </summary>
        void ISystem.OnDestroy()
        {
            GameApplication.Instance.GetSystem<PerformanceOptionSystem>().RemoveProvider(this);

            OnDestroy_private();

            GameApplication.Instance.AppFocusLost -= OnWillResignActive_private;
            GameApplication.Instance.AppFocusGained -= OnBecameActive_private;
            GameApplication.Instance.AppMinimized -= OnPause_private;
            GameApplication.Instance.AppResumed -= OnAppResumed;

            // inputHook exists only after Init has run. Setting it to null lets a later Init
            // create a new one.
            if (inputHook != null)
            {
                inputHook.Dispose();
                inputHook = null;
            }
        }

        /// <summary>
        /// Reruns only the native Gaia init and ignores its bool result. If gaiaInitializedSource
        /// already completed earlier, RegisterCompliancy will not wait for this new run.
        /// </summary>
        public void ReInitGaia()
        {
            Init_Gaia_private();
        }

        private InputManager.InputHook? inputHook = null;

        /// <summary>
        /// Does nothing when the system is already initialized or no settings component is
        /// configured. IsInitialized becomes true only at the very end, so if a step throws, the
        /// next call starts again from creating the input hook.
        /// </summary>
        public void Init()
        {
            if (IsInitialized) return;
            var settingsComponent = GameApplication.Instance.Settings.GetComponent<CaptainPlanetSettingsComponent>();
            if (settingsComponent == null)
                return;

            inputHook = new InputManager.InputHook(ProcessInput, 100, GameApplication.Instance.World);

            // Subscribed before Init_Gaia_private so a callback fired during that call is not
            // missed. Kill does not remove this handler, so each Init after Kill adds another one;
            // extra TrySetResult calls on the completed source have no effect.
            OnGaiaInitialized += CaptainPlanet_OnGaiaInitialized;

            // The bool results of the native init calls are ignored, so each later subsystem is
            // started whatever the earlier ones reported. IAP gets the fake billing file as an
            // absolute path and the bundle id from Defs.
            Init_Gaia_private();
            Init_IAP_private(GameApplication.GetAbsolutePath(settingsComponent.FakeBillingFilename), GameApplication.Instance.Defs.BundleId);
            Init_CRM_private();
            // The platform safe-area insets are copied field by field into the Insets struct
            // passed to native code.
            Insets safeAreaInset = GetSafeAreaInsets();
            Init_PopUps_private(safeAreaInset);
            Init_InGameBrowser_private();

            HestiaStorage.Init();

            //  In case the localization was initialized before us
            var localizationComponent = GameApplication.Instance.World.GetGlobalComponent<LocalizationComponent>();
            if (localizationComponent != null)
            {
                OnLanguageChanged_private(localizationComponent.Language.LanguageCode);
                localizationComponent.LanguageChanged += Localization_LanguageChanged;
            }

            // Setting this recomputes CanApplyStashedHestiaConfig, so a stash stored before Init
            // becomes applicable at this point.
            IsInitialized = true;
        }

        /// <summary>
        /// configStatus is ignored, so any status, including Error or Ban, completes the source
        /// with true.
        /// </summary>
        private void CaptainPlanet_OnGaiaInitialized(ConnectionStatus configStatus, string banMessage)
        {
            gaiaInitializedSource.TrySetResult(true);
        }

        private Insets GetSafeAreaInsets()
        {
            PlatformInfo.SafeAreaInsets setInsets = PlatformInfo.GetSafeAreaInsets();
            return new Insets
            {
                Top = setInsets.Top,
                Left = setInsets.Left,
                Bottom = setInsets.Bottom,
                Right = setInsets.Right
            };
        }

        public void RequestTrackingAuthorization()
        {
            RequestTrackingAuthorization_private();
        }

        public bool TrackingAuthorizationNeeded()
        {
            return TrackingAuthorizationNeeded_private();
        }

        /// <summary>
        /// Returns whether an age gate is needed. For example, callback (0, false) returns false
        /// and completes CompliancyInited; (0, true) returns true and leaves CompliancyInited
        /// pending. (7, false) faults the task with CompliancyRegistrationException, errorCode 7,
        /// yet still completes CompliancyInited, because the TrySetResult after TrySetException
        /// does nothing but the age-gate check still runs.
        /// </summary>
        public async Task<bool> InitCompliancy(System.Threading.CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> resultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnCompliancyFinishedHandler(int errorCode, bool isAgeGateNeeded)
            {
                OnCompliancyChecked -= OnCompliancyFinishedHandler;
                if (errorCode != 0)
                {
                    resultSource.TrySetException(new CompliancyRegistrationException { errorCode = errorCode });
                }
                resultSource.TrySetResult(isAgeGateNeeded);
                if (!isAgeGateNeeded)
                {
                    compliancyInitedSource.TrySetResult(true);
                }
            }
            // Subscribed before the native call so a callback raised during InitCompliancy_private
            // still reaches this handler.
            OnCompliancyChecked += OnCompliancyFinishedHandler;

            InitCompliancy_private();

            // A token already cancelled throws here, after the native call has been made and with
            // the handler still subscribed. The handler removes itself only when the callback
            // arrives.
            cancellationToken.ThrowIfCancellationRequested();
            return await resultSource.Task.WithCancellation(true, cancellationToken);
        }

        /// <summary>
        /// Carries the native error code in a public field; the exception message is left at its
        /// default.
        /// </summary>
        public class CompliancyRegistrationException : Exception
        {
            public int errorCode;
        }

        /// <summary>
        /// Follows the same completion rules as InitCompliancy, but first waits for the first
        /// Gaia-initialized callback. Its handler also applies profileGender through SetGender on
        /// every callback, including failed ones.
        /// </summary>
        public async Task<bool> RegisterCompliancy(int profileAge, Gender profileGender, System.Threading.CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> resultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnCompliancyFinishedHandler(int errorCode, bool isAgeGateNeeded)
            {
                OnCompliancyChecked -= OnCompliancyFinishedHandler;
                if (errorCode != 0)
                {
                    resultSource.TrySetException(new CompliancyRegistrationException { errorCode = errorCode });
                }
                SetGender(profileGender);
                resultSource.TrySetResult(isAgeGateNeeded);
                if (!isAgeGateNeeded)
                {
                    compliancyInitedSource.TrySetResult(true);
                }
            }
            // The wait comes before subscribing, so a compliancy callback raised before this point
            // reaches only other handlers. The cancellation token is not observed during this
            // wait.
            await gaiaInitializedSource.Task;
            OnCompliancyChecked += OnCompliancyFinishedHandler;
            RegisterCompliancy_private(profileAge, profileGender);

            cancellationToken.ThrowIfCancellationRequested();
            return await resultSource.Task.WithCancellation(true, cancellationToken);
        }

        /// <summary>
        /// True only when native code reports support and CrmGameConfig has a section whose Enable
        /// value is true. With no config yet, for example before the first DispatchHestiaConfig,
        /// the ?? yields false.
        /// </summary>
        public bool IsCMPEnabled()
        {
            return IsCMPSupported_private() && (CrmGameConfig?["Didomi"]?.SafeGetBool("Enable") ?? false);
        }

        /// <summary>
        /// The native init runs with the enabled flag either way. The task completes with true only
        /// when the ready callback arrives, so it never completes with false by itself.
        /// </summary>
        public async Task<bool> InitCMP(System.Threading.CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> resultSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void OnDidomiReadyHandler()
            {
                OnDidomiReady -= OnDidomiReadyHandler;
                resultSource.TrySetResult(true);
            }

            OnDidomiReady += OnDidomiReadyHandler;

            var isCMPEnabled = IsCMPEnabled();
            Init_CMP_private(isCMPEnabled);

            cancellationToken.ThrowIfCancellationRequested();
            return await resultSource.Task.WithCancellation(true, cancellationToken);
        }

        /// <summary>
        /// Resets the system rather than disposing it. It drops the language subscription, runs
        /// OnDestroy and then OnCreate on the same native handle, resets SocialManager when there
        /// is one, and leaves IsInitialized false, so Init must be called again. Init subscribes to
        /// LanguageChanged again, which is why that handler is removed here first.
        /// </summary>
        public void Kill()
        {
            var localizationComponent = GameApplication.Instance.World.GetGlobalComponent<LocalizationComponent>();
            if (localizationComponent != null)
            {
                localizationComponent.LanguageChanged -= Localization_LanguageChanged;
            }

            ((ISystem)this).OnDestroy();

            ((ISystem)this).OnCreate();

            GameApplication.Instance.GetSystem<SocialManager>()?.Reset();

            IsInitialized = false;
        }

        /// <summary>
        /// Native resume comes first, then the current device size is sent, so native code gets the
        /// dimensions as they are at resume time.
        /// </summary>
        private void OnAppResumed()
        {
            OnResume_private();
            OnSetDeviceResolution_private(PlatformInfo.DeviceWidth, PlatformInfo.DeviceHeight);
        }

        /// <summary>
        /// The defaults are the literal words title, message and description. Each string becomes a
        /// native copy that is valid only during ShareFile_private, and all four are destroyed in
        /// creation order once the call returns.
        /// </summary>
        public void ShareFile(string filePath, string title = "title", string message = "message", string description = "description")
        {
            var filePathInPtr = MoreMarshal.CreateNativeString(filePath);
            var titleInPtr = MoreMarshal.CreateNativeString(title);
            var messageInPtr = MoreMarshal.CreateNativeString(message);
            var descriptionInPtr = MoreMarshal.CreateNativeString(description);
            ShareFile_private(filePathInPtr, titleInPtr, messageInPtr, descriptionInPtr);
            MoreMarshal.DestroyNativeString(filePathInPtr);
            MoreMarshal.DestroyNativeString(titleInPtr);
            MoreMarshal.DestroyNativeString(messageInPtr);
            MoreMarshal.DestroyNativeString(descriptionInPtr);
        }

        /// <summary>
        /// The string getters of this class all follow this pattern: take the native pointer, copy
        /// it into a managed string, then destroy the native string. The managed copy stays valid
        /// afterwards.
        /// </summary>
        public string GetDownloadDirectory()
        {
            var directoryInPtr = GetPlatformDownloadDirectory_private();
            string directory = MoreMarshal.NativeStringToString(directoryInPtr);
            MoreMarshal.DestroyNativeString(directoryInPtr);
            return directory;
        }

        public bool IsNetworkAvailable
        {
            get { return Platform_IsNetworkAvailable_private(); }
        }

        public bool IsWifiAvailable
        {
            get { return Platform_IsWifiAvailable_private(); }
        }

        /// <summary>
        /// Queries native code on every read; nothing is cached.
        /// </summary>
        public string DataCenter
        {
            get 
            {
                var dataCenterInPtr = Gaia_GetDataCenter_private();
                string dataCenter = MoreMarshal.NativeStringToString(dataCenterInPtr);
                MoreMarshal.DestroyNativeString(dataCenterInPtr);
                return dataCenter;
            }
        }

        /// <summary>
        /// Each read asks native code for text and parses it as JSON into GeoLocation with
        /// Newtonsoft. The result is nullable, and JSON null text gives null.
        /// </summary>
        public Ixtarex.CaptainPlanet.GeoLocation? Location
        {
            get
            {
                var geoLocationStringInPtr = Platform_GetGeolocation_private();
                string geoLocationString = MoreMarshal.NativeStringToString(geoLocationStringInPtr);
                MoreMarshal.DestroyNativeString(geoLocationStringInPtr);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Ixtarex.CaptainPlanet.GeoLocation>(geoLocationString);
            }
        }

        /// <summary>
        /// Comes from the native platform query, not from the LocalizationComponent language that
        /// Init and Localization_LanguageChanged send to native code.
        /// </summary>
        public string Language
        {
            get 
            {
                var languageInPtr = Platform_GetLanguage_private();
                string langauge = MoreMarshal.NativeStringToString(languageInPtr);
                MoreMarshal.DestroyNativeString(languageInPtr);
                return langauge;
            }
        }

        public string CountryCode
        {
            get 
            {
                var countryCodeInPtr = Platform_GetCountryCode_private();
                string countryCode = MoreMarshal.NativeStringToString(countryCodeInPtr);
                MoreMarshal.DestroyNativeString(countryCodeInPtr);
                return countryCode;
            }
        }

        public string PandoraURL
        {
            get 
            {
                var pandoraUrlInPtr = Gaia_GetPandoraURL_private();
                string pandoraUrl = MoreMarshal.NativeStringToString(pandoraUrlInPtr);
                MoreMarshal.DestroyNativeString(pandoraUrlInPtr);
                return pandoraUrl;
            }
        }

        public string FederationURL
        {
            get 
            {
                var federationUrlInPtr = Gaia_GetFederationURL_private();
                string federationUrl = MoreMarshal.NativeStringToString(federationUrlInPtr);
                MoreMarshal.DestroyNativeString(federationUrlInPtr);
                return federationUrl;
            }
        }

        /// <summary>
        /// Like the other Gaia properties, each read returns whatever native code holds at that
        /// moment.
        /// </summary>
        public string AnonymousCredential
        {
            get 
            {
                var anonymousCredentialInPtr = Gaia_GetAnonymousCredential_private();
                string anonymousCredential = MoreMarshal.NativeStringToString(anonymousCredentialInPtr);
                MoreMarshal.DestroyNativeString(anonymousCredentialInPtr);
                return anonymousCredential;
            }
        }

        public string AnonymousPassword
        {
            get 
            {
                var anonymousPasswordInPtr = Gaia_GetAnonymousPassword_private();
                string anonymousPassword = MoreMarshal.NativeStringToString(anonymousPasswordInPtr);
                MoreMarshal.DestroyNativeString(anonymousPasswordInPtr);
                return anonymousPassword;
            }
        }

        public string ShiftedAlias
        {
            get
            {
                var aliasInPtr = Gaia_GetShiftedAlias_private();
                string shiftedAlias = MoreMarshal.NativeStringToString(aliasInPtr);
                MoreMarshal.DestroyNativeString(aliasInPtr);
                return shiftedAlias;
            }
        }

        public string AccessToken
        {
            get
            {
                var accessTokenInPtr = Gaia_GetAccessToken_private();
                string accessToken = MoreMarshal.NativeStringToString(accessTokenInPtr);
                MoreMarshal.DestroyNativeString(accessTokenInPtr);
                return accessToken;
            }
        }

        public string FedId
        {
            get 
            {
                var fedIdInPtr = Gaia_GetFedId_private();
                string fedId = MoreMarshal.NativeStringToString(fedIdInPtr);
                MoreMarshal.DestroyNativeString(fedIdInPtr);
                return fedId;
            }
        }

        public string GDID 
        {
            get 
            {
                var gdIdInPtr = Gaia_GetGDID_private();
                string gdId = MoreMarshal.NativeStringToString(gdIdInPtr);
                MoreMarshal.DestroyNativeString(gdIdInPtr);
                return gdId;
            }
        }

        public string HDIDFV
        {
            get
            {
                var hdidfvInPtr = Platform_GetHDIDFV_private();
                string hdidfv = MoreMarshal.NativeStringToString(hdidfvInPtr);
                MoreMarshal.DestroyNativeString(hdidfvInPtr);
                return hdidfv;
            }
        }

        /// <summary>
        /// The getter uses a null-forgiving operator, yet still returns null before
        /// ISystem.OnCreate. The setter acts only on a different instance and hooks its
        /// StashChanged so that stash edits recompute CanApplyStashedHestiaConfig.
        /// </summary>
        private HestiaStorage? HestiaStorage
        {
            get
            {
                return hestiaStorage!;
            }
            set
            {
                if (value != hestiaStorage)
                {
                    // Assigning null would throw on the subscription line below, because
                    // StashChanged is accessed on the new value.
                    hestiaStorage = value!;

                    // dispatch events externally
                    hestiaStorage.StashChanged += (s, a) => { UpdateCanApplyStashedHestiaConfig(); };
                }
            }
        }

        public int HestiaSlot
        {
            // Returns -1 when there is no storage yet; otherwise the storage's CurrentSlot.
            get { return HestiaStorage?.CurrentSlot ?? -1; }

        }

        private bool canApplyStashedHestiaConfig;
        /// <summary>
        /// True only while Init has completed and a stash exists. Listeners hear about changes
        /// through CanApplyStashedHestiaConfigChanged.
        /// </summary>
        public bool CanApplyStashedHestiaConfig
        {
            get => canApplyStashedHestiaConfig;
            private set
            {
                if (value != canApplyStashedHestiaConfig)
                {
                    canApplyStashedHestiaConfig = value;
                    CanApplyStashedHestiaConfigChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Apply the stashed hestia config.
        /// You can listen for changes with CanApplyStashedHestiaConfigChanged.
        /// </summary>
        public bool ApplyStashedHestiaConfig()
        {
            // Returns false without touching anything until Init has completed and a stash exists.
            // Otherwise it returns the result of DispatchHestiaConfig, which is what SaveStash
            // reports.
            bool result = false;

            if (CanApplyStashedHestiaConfig)
            {
                result = DispatchHestiaConfig();
            }

            return result;
        }

        public void StashHestiaConfig(JObject hestiaJson)
        {
            // Only stores the JSON. The change reaches CanApplyStashedHestiaConfig through
            // StashChanged, and nothing is dispatched until ApplyStashedHestiaConfig. This throws
            // NullReferenceException when called before ISystem.OnCreate.
            this.HestiaStorage!.SetStash(hestiaJson);
        }

        /// <summary>
        /// Changing the value recomputes CanApplyStashedHestiaConfig. Both OnCreate and Kill set it
        /// to false; only Init sets it to true.
        /// </summary>
        private bool IsInitialized
        {
            get { return isInitialized; }
            set
            {
                if (value != isInitialized)
                {
                    isInitialized = value;
                    UpdateCanApplyStashedHestiaConfig();
                }
            }
        }

        private void UpdateCanApplyStashedHestiaConfig()
        {
            // For example, after Init with a stash set this is true; after Kill, or with an empty
            // stash, it is false.
            CanApplyStashedHestiaConfig = IsInitialized && this.HestiaStorage!.Stash != null;
        }

        /// <summary>
        /// async void, so the caller cannot await it and cannot observe exceptions thrown after the
        /// await. It waits for CompliancyInited, then registers the token, or unregisters instead
        /// when remote notifications are forbidden. If no compliancy callback ever reports that no
        /// age gate is needed, it never continues.
        /// </summary>
        public async void RegisterEndPoint(String devicetoken)
        {
            await CompliancyInited;

            if (!IsRestrictionPresent(CompliancyRestriction.FORBID_REMOTE_NOTIFICATIONS))
            {
                RegisterEndPoint_private(devicetoken);
            }
            else
            {
                UnRegisterEndPoint_private();
            }
        }

        public void OnPause()
        {
            OnPause_private();
        }

        /// <summary>
        /// Needs a non-null stash; ApplyStashedHestiaConfig checks this before calling. The steps
        /// run in order: native dispatch, the game section, IAP, the offline store, the external
        /// event, and finally saving.
        /// </summary>
        internal bool DispatchHestiaConfig()
        {
            DispatchHestiaConfig_private(this.HestiaStorage!.Stash!.ToString());

            // as JObject gives null when the game section is missing or is not an object. The
            // setter runs RefreshDatabases either way.
            CrmGameConfig = this.HestiaStorage!.Stash!["game"] as JObject;

            var iapConfig = this.HestiaStorage!.Stash!["iap"];
            if (iapConfig != null)
            {
                var iapManager = GameApplication.Instance.GetSystem<IAPManager>();

                // Items are preloaded only while the IAP manager is not yet refreshed. IsRefreshed
                // is then forced to false before RefreshStore_internal, so every dispatch resets
                // it.
                if (!iapManager.IsRefreshed)
                {
                    iapManager.PreLoadItems(iapConfig!.ToString());
                }
                iapManager.IsRefreshed = false;

                iapManager.RefreshStore_internal(iapConfig!.ToString());
            }

            // The offline store section is parsed only when someone is subscribed to
            // OnOfflineStoreLoaded, and only if the section exists.
            if (OnOfflineStoreLoaded != null)
            {
                var offlineStoreConfig = this.HestiaStorage!.Stash!["offline_store"];
                if (offlineStoreConfig != null)
                {
                    var offlineStoreData = new OfflineStoreData(offlineStoreConfig);
                    OnOfflineStoreLoaded(offlineStoreData);
                }
            }

            // dispatch external event
            OnHestiaDispatched?.Invoke(this.HestiaStorage.Stash);

            return this.HestiaStorage!.SaveStash();
        }

        /// <summary>
        /// Static and marked MonoPInvokeCallback because ahead-of-time Mono platforms can only call
        /// static methods back from native code. The GCHandle is freed after SetCompleted, so each
        /// handle can be completed once; a second call with the same handle would use a freed
        /// handle.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(GaiaRequestAdapterCallback))]
        public static void CompleteGaiaRequest(IntPtr gaiaRequestHandle, int responseCode, string responseStr)
        {
            var handle = GCHandle.FromIntPtr(gaiaRequestHandle);
            GaiaRequest request = (GaiaRequest)handle.Target;
            request.SetCompleted(responseCode, responseStr);
            handle.Free();
        }

        /// <summary>
        /// The static callbacks hold no instance data. Each one delivers its arguments to whichever
        /// CaptainPlanet GameApplication.Instance.GetSystem returns at that moment.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(GaiaInitializedCallback))]
        static private void GaiaInitialized(ConnectionStatus configStatus, string banMessage)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnGaiaInitialized?.Invoke(configStatus, banMessage);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(GaiaFastInitializedCallback))]
        static private void GaiaFastInitialized(string federationUrl)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnGaiaFastInitialized?.Invoke(federationUrl);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(UserAliasAvailableCallback))]
        static private void UserAliasAvailable(string alias)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnUserAliasAvailable?.Invoke(alias);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(IGB_UnreadNewsChangedCallback))]
        static private void IGB_UnreadNewsChanged(int unreadNewsNumber)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnUnreadNewsChanged?.Invoke(unreadNewsNumber);
        }

        /// <summary>
        /// Passes the result to every handler currently attached to the private OnCompliancyChecked
        /// event, which are the pending InitCompliancy and RegisterCompliancy handlers.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(CompliancyCallback))]
        static private void CompliancyFinishedCallback(int errorCode, bool isAgeGateNeeded)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnCompliancyChecked?.Invoke(errorCode, isAgeGateNeeded);
        }

        /// <summary>
        /// Notifies the private ready event that InitCMP waits on.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(DidomiCallback))]
        static private void DidomiSDKReadyCallback()
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnDidomiReady?.Invoke();
        }

        [MonoTouch.MonoPInvokeCallback(typeof(ATTrackingCallback))]
        static private void ATTracking(InformationTrackingStatus status)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnATTrackingStatusChanged?.Invoke(status);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(RedirectFromPopupCallback))]
        static private void PopUps_RedirectFromPopupCallback(string action)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnRedirectFromPopup?.Invoke(action);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(IGB_ErrCodeChangedCallback))]
        static private void IGB_ErrCodeChanged(int errCode)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnIGBErrCodeChanged?.Invoke(errCode);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(AutomationEventCallback))]
        static private void OnAutomationEventCallback(string parameters)
        {
            CaptainPlanet captainPlanet = GameApplication.Instance.GetSystem<CaptainPlanet>();
            captainPlanet.OnAutomationEvent?.Invoke(parameters);
        }

        /// <summary>
        /// Only the new culture is used; its language code is sent to native code.
        /// </summary>
        private void Localization_LanguageChanged(Culture? from, Culture to)
        {
            OnLanguageChanged_private(to.Language.LanguageCode);
        }

        /// <summary>
        /// Does nothing without a localization component; otherwise it sends the current language
        /// index, not the language code.
        /// </summary>
        public void IGPLaunch()
        {
            var localizationComponent = GameApplication.Instance.World.GetGlobalComponent<LocalizationComponent>();
            if (localizationComponent != null)
            {
                LaunchIGP_private(localizationComponent.Language.LanguageIndex);
            }
        }

        private void InputManager_OnDeviceConnect(IInputDevice inputDevice)
        {
            if (inputDevice is Keyboard keyboard)
            {
                keyboard.KeyChangedEvent += Keyboard_KeyChangedEvent;
            }
        }

        private void InputManager_OnDeviceDisconnected(IInputDevice inputDevice)
        {
            if (inputDevice is Keyboard keyboard)
            {
                keyboard.KeyChangedEvent -= Keyboard_KeyChangedEvent;
            }
        }

        /// <summary>
        /// Only a key-down of BACK is forwarded, and the native result is discarded.
        /// </summary>
        private void Keyboard_KeyChangedEvent(Keyboard.Key key, bool isDown)
        {
            if (key == Keyboard.Key.BACK && isDown)
            {
                OnBackPressed_private();
            }
        }

        private void FillGameOptionsDict()
        {
            // Cleared first, so a refill after Kill drops stale entries. With no settings
            // component the dictionary stays empty.
            gameOptionsDict.Clear();

            CaptainPlanetSettingsComponent? settingsComponent = GameApplication.Instance.Settings.GetComponent<CaptainPlanetSettingsComponent>();
            if (settingsComponent == null)
                return;

            // Each name list must be non-null, or the foreach throws. A name listed under several
            // types keeps the value from the last list read: a name in both the int and the bool
            // lists ends up holding a bool.
            foreach (var name in settingsComponent.IntOptionNames!)
            {
                gameOptionsDict[name] = GameOptions2_GetInt(name);
            }

            foreach (var name in settingsComponent.FloatOptionNames!)
            {
                gameOptionsDict[name] = GameOptions2_GetFloat(name);
            }
            
            foreach (var name in settingsComponent.BoolOptionNames!)
            {
                gameOptionsDict[name] = GameOptions2_GetBool(name);
            }

            foreach (var name in settingsComponent.StringOptionNames!)
            {
                // The native string is copied and then destroyed, so the dictionary holds only
                // managed strings.
                var strInPtr = GameOptions2_GetString(name);
                var str = MoreMarshal.NativeStringToString(strInPtr);
                gameOptionsDict[name] = str;
                MoreMarshal.DestroyNativeString(strInPtr);
            }
        }

        IReadOnlyDictionary<string, object> IPerformanceOptionProvider.Options => gameOptionsDict;

        /// <summary>
        /// True once a dispatched stash supplied a game section that is an object.
        /// </summary>
        public bool HasGameConfig => CrmGameConfig != null;

        public Newtonsoft.Json.Linq.JObject? CrmGameConfig
        {
            get
            {
                return crmGameConfig;
            }
            // Every assignment refreshes the databases, even when the value is the same or is
            // null.
            set
            {
                crmGameConfig = value;
                RefreshDatabases();
            }
        }

        private Dictionary<string, CRMDatabaseChanger> changers = new Dictionary<string, CRMDatabaseChanger>();

        /// <summary>
        /// The key is the file name without folder or extension; for example, Tables/units.db looks
        /// up units. A miss returns a new empty changer each time, not a shared one.
        /// </summary>
        public CRMDatabaseChanger GetChanger(string dbPath)
        {
            string database = Path.GetFileNameWithoutExtension(dbPath);
            changers.TryGetValue(database, out var ch);
            return ch ?? new CRMDatabaseChanger();
        }

        private void RefreshDatabases()
        {
            // With a null config, changers is not cleared, so the loop below hands table
            // components the changers built from the previous config.
            if (CrmGameConfig != null)
            {
                changers.Clear();

                // Each property of _OverrideTables becomes a changer keyed by the property name.
                // An entry whose constructor throws GameParameterSelectorNotFoundException is
                // skipped, and GetChanger then returns an empty changer for it.
                var overrideTableForEachGame = CrmGameConfig["_OverrideTables"];
                if (overrideTableForEachGame != null && overrideTableForEachGame.HasValues)
                {
                    var obj = overrideTableForEachGame as JObject;
                    foreach (var token in obj!)
                    {
                        try
                        {
                            changers[token.Key] = new CRMDatabaseChanger(token.Value as Newtonsoft.Json.Linq.JObject);
                        }
                        catch(GameParameterSelectorNotFoundException)
                        {
                        }
                    }
                }
            }

            // Reassigns the changer of every active table component that has a database, so tables
            // loaded earlier also pick up the new overrides.
            foreach (var tableComponent in GameApplication.Instance.World.EnumerateActiveComponents<CrmTableComponent>())
            {
                if (tableComponent!.Database != null)
                {
                    tableComponent.Database.Changer = GetChanger(tableComponent.Database.File);
                }
            }
        }
        private Newtonsoft.Json.Linq.JObject? crmGameConfig;

        /// <summary>
        /// The enums from here on cross the native boundary as int. Their numbers must match those
        /// on the native side, so reordering or inserting members changes what native code
        /// receives.
        /// </summary>
        public enum BanType : int
        {
            Total = 0,
            Social = 1,
            JailbrokenDevice = 2,
            BannedFromEvent = 3,
            Undefined = 4,
        }

        /// <summary>
        /// Numbered consecutively from 0 to 85 and passed to IsRestrictionPresent by number.
        /// </summary>
        public enum CompliancyRestriction : int
        {
            REQUIRE_AGE_GATE = 0,
            REQUIRE_AGE_GATE_1 = 1,
            REQUIRE_AGE_GATE_1_1 = 2,
            REQUIRE_AGE_DISCLAIMER = 3,
            REQUIRE_DISCLAIMER = 4,
            FORBID_REMOTE_NOTIFICATIONS = 5,
            FORBID_REMOTE_NOTIFICATIONS_9_1 = 6,
            FORBID_LOCAL_NOTIFICATIONS = 7,
            FORBID_PURCHASE_INCENTIVES = 8,
            FORBID_PURCHASE_INCENTIVES_11 = 9,
            FORBID_PURCHASE_INCENTIVES_13 = 10,
            FORBID_PURCHASE_INCENTIVES_22 = 11,
            FORBID_PURCHASE_INCENTIVES_39 = 12,
            FORBID_MEMBERSHIP_PURCHASE = 13,
            FORBID_PERCENT_FREE_IAP = 14,
            REQUIRE_CURRENCY_TUTORIAL = 15,
            FORBID_PUBLIC_PERSONAL_INFO = 16,
            FORBID_CHAT = 17,
            FORBID_SOCIAL_FEATURES = 18,
            FORBID_SOCIAL_FEATURES_26 = 19,
            FORBID_SOCIAL_FEATURES_27 = 20,
            FORBID_SOCIAL_FEATURES_28 = 21,
            FORBID_SOCIAL_FEATURES_29 = 22,
            FORBID_SOCIAL_FEATURES_30 = 23,
            FORBID_SOCIAL_FEATURES_31 = 24,
            FORBID_SOCIAL_FEATURES_32 = 25,
            FORBID_SOCIAL_FEATURES_33 = 26,
            FORBID_SOCIAL_FEATURES_34 = 27,
            FORBID_SOCIAL_FEATURES_35 = 28,
            FORBID_SOCIAL_FEATURES_36 = 29,
            FORBID_PERSONAL_DATA_TRACKING = 30,
            FORBID_PERSONAL_DATA_TRACKING_40 = 31,
            FORBID_PERSONAL_DATA_TRACKING_40_1 = 32,
            FORBID_PERSONAL_DATA_TRACKING_41 = 33,
            FORBID_PERSONAL_DATA_TRACKING_41_1 = 34,
            FORBID_PERSONAL_DATA_TRACKING_46 = 35,
            FORBID_PERSONAL_DATA_TRACKING_46_1 = 36,
            FORBID_PERSONAL_DATA_TRACKING_46_2 = 37,
            REQUIRE_REAL_ID_REGISTRATION = 38,
            FORBID_UNREGISTERED_ACCESS_AFTER_PERIOD = 39,
            FORBID_UNREGISTERED_IAP = 40,
            REQUIRE_PARENTAL_APPROVAL = 41,
            CHECK_PARENTAL_CONSENT = 42,
            STANDARD_PARENTAL_INFO = 43,
            SPECIFIC_PARENTAL_INFO = 44,
            FORBID_GATCHA_DIRECT_SALE = 45,
            FORBID_SHOP_PROMOS = 46,
            FORBID_GPS_GEOLOC_USE = 47,
            FORBID_GPS_GEOLOC_USE_49 = 48,
            FORBID_GPS_GEOLOC_USE_49_1 = 49,
            FORBID_PROMO_TAGS = 50,
            FORBID_ACCESS_POPUP = 51,
            FORBID_ADS = 52,
            FORBID_ADS_48 = 53,
            FORBID_ADS_48_1 = 54,
            FORBID_ACCESS_DAILY_TIME_LIMIT = 55,
            FORBID_ACCESS_DAILY_TIME_LIMIT_51 = 56,
            FORBID_ACCESS_DAILY_TIME_LIMIT_51_1 = 57,
            FORBID_ACCESS_NIGHT_TIME = 58,
            FORBID_ACCESS_NIGHT_TIME_52 = 59,
            FORBID_ACCESS_NIGHT_TIME_52_1 = 60,
            REQUIRE_AFTER_AGE_GATE_DISCLAIMER = 61,
            REQUIRE_AFTER_AGE_GATE_DISCLAIMER_3 = 62,
            REQUIRE_AFTER_AGE_GATE_DISCLAIMER_4 = 63,
            HAS_DAILY_TIME_LIMIT = 64,
            HAS_DAILY_TIME_LIMIT_53 = 65,
            HAS_DAILY_TIME_LIMIT_53_1 = 66,
            FORBID_DIDOMI = 67,
            UNKNOWN_RESTRICTION = 68,
            NAME_CHANGE = 69,
            EXIT = 70,
            NO_IN_APP_PURCHASE = 71,
            OutOfTheGameturePaym = 72,
            BLOCK_THIRD_PARTY_PLATFORM_MENUS = 73,
            ThirdPartyPurchase = 74,
            NoOldPriceDisplay = 75,
            Violence = 76,
            BattlePass_Notifications = 77,
            Zero = 78,
            InterventionRequired = 79,
            RegionUnderage = 80,
            LimitCurrencyPurchase = 81,
            Analytics = 82,
            InAppPurchase = 83,
            OfficialRep = 84,
            NEEDS_IAP_DISCLAIMERS = 85,
        }

        /// <summary>
        /// Arrives through the Gaia-initialized callback. CaptainPlanet_OnGaiaInitialized completes
        /// its source for every value alike.
        /// </summary>
        public enum ConnectionStatus : int
        {
            Success = 0,
            Error = 1,
            MandatoryUpdate = 2,
            IpBlocked = 3,
            Maintenance = 4,
            Ban = 5,
            Optional = 6,
        }

        /// <summary>
        /// Unknown is 0 and therefore also default(Gender). Values reach native code through
        /// SetGender and RegisterCompliancy_private and come back from GetCompliancyGender.
        /// </summary>
        public enum Gender : int
        {
            Unknown = 0,
            Declined = 1,
            Male = 2,
            Female = 3,
        }

        /// <summary>
        /// Selected by number in InGameBrowser_OpenPage.
        /// </summary>
        public enum IGB_Page : int
        {
            GameReview = 0,
            GameUpdate = 1,
            News = 2,
            Forum = 3,
            FacebookPage = 4,
            PrivacyPolicy = 5,
            TermsOfUse = 6,
            EULA = 7,
            CustomerCare = 8,
            CookiesPolicy = 9,
        }

        /// <summary>
        /// Delivered by the tracking callback to OnATTrackingStatusChanged.
        /// </summary>
        public enum InformationTrackingStatus : int
        {
            Authorized = 0,
            Denied = 1,
            NotDetermined = 2,
            Restricted = 3,
        }

        /// <summary>
        /// Sent with OF_ConnectivityType through OnlineFramework_SendConnectivityEvent.
        /// </summary>
        public enum OF_ConnectivityStatus : int
        {
            Success = 0,
            Fail = 1,
            Dev = 2,
        }

        public enum OF_ConnectivityType : int
        {
            LoginTracker = 0,
            SinglePlayerDisconects = 1,
            MultiplayerDisconnects = 2,
            Chat = 3,
            Shop = 4,
            Matchmaking = 5,
            MatchmakingTime = 6,
            Custom_1 = 7,
            Custom_2 = 8,
        }
    }
}
