/*
 * Connects the game to native social-network services for the SNSType networks: login and logout,
 * achievements, leaderboards, user names and ids, and downloading a Facebook avatar. The
 * constructor hands three delegates to the native constructor. When native code later calls those
 * static callbacks, they find the registered SocialManager through
 * GameApplication.Instance.GetSystem and raise its public events. As an ISystem it loads the SNS
 * config JSON from assets on create, passes it to native code, and calls the native update on each
 * update tick. One native handle, checked in Self and destroyed once on Dispose, backs every call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Util;

namespace Ixtarex.CaptainPlanet
{
    public class SocialManager : IDisposable, INativeReference, ISystem
    {
        /// <summary>
        /// Signatures that native code calls back through; each callback receives the SNSType the
        /// event concerns.
        /// </summary>
        public delegate void ConnectionCallback(SNSType type);
        public delegate void FacebookAvatarDownloadedCallback(SNSType type);
        /// <summary>
        /// Takes no arguments; it is the type of both the screen block and unblock callbacks given
        /// to SetScreenCallbacks_private.
        /// </summary>
        public delegate void GLSocialLib_ScreenCallback();
        public delegate void LoginFinishedCallback(SNSType type);
        /// <summary>
        /// The numeric values, not the names, are what native code receives in every call that
        /// takes an SNSType.
        /// </summary>
        public enum SNSType
        {
            Facebook = 4,
            Google = 11,
            MicrosoftGraph = 14,
            AppleSignIn = 19,
            Unsupported = 20,
        }
        /// <summary>
        /// When false, the native object is owned elsewhere and CloseHandle leaves it and the
        /// handle untouched.
        /// </summary>
        private bool autoDestroy = true;

        protected event Action Disposing;
        [Ixtarex.Templates.TemplateIgnore(true)]
        private IntPtr self;

        [Ixtarex.Templates.TemplateIgnore(true)]
        nint INativeReference.Self
        {
            get
            {
                // Zero after CloseHandle, or if native construction returned zero; throwing keeps
                // a zero pointer out of native calls.
                if (self == IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + this.GetType().Name + " is disposed.");
                }
                return self;
            }
        }
        private bool disposed;
        protected void InitSelf(nint _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Destroys an owned native object once and zeroes the handle, so later calls throw in
        /// Self.
        /// </summary>
        private void CloseHandle()
        {
            if (self != IntPtr.Zero && autoDestroy)
            {
                SocialManager_Destruct(self);
                self = IntPtr.Zero;
            }
        }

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
        /// The disposed flag makes repeat calls no-ops; Disposing fires only on this explicit path,
        /// before the handle is closed.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    var disposing2 = this.Disposing;
                    if (disposing2 != null)
                        disposing2();
                }
                this.CloseHandle();

                this.disposed = true;
            }
        }

        ~SocialManager()
        {
            // It does not call Dispose2, so the native object is not destroyed from here.
            Console.WriteLine("WARNING: Object of type SocialManager was not disposed");
        }
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_Destruct(IntPtr self);

        /// <summary>
        /// The native constructor receives three function pointers built from the delegates passed
        /// to it.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SocialManager_Construct(ConnectionCallback connectionCallback, FacebookAvatarDownloadedCallback avatarCallback, LoginFinishedCallback loginFinishedCallback);
        /// <summary>
        /// Holding the delegates in instance fields keeps them reachable for as long as this
        /// instance lives; a collected delegate would leave native code holding a dangling function
        /// pointer. They wrap static methods because native code calls them without any managed
        /// instance.
        /// </summary>
        private ConnectionCallback ConnectionCallbackDelegate = ConnectionCheckedCallback;
        private FacebookAvatarDownloadedCallback AvatarCallbackDelegate = FacebookAvatarDownloaded;
        private LoginFinishedCallback LoginFinishedCallbackDelegate = LoginFinished;
        /// <summary>
        /// Raised from the static callbacks; with no subscribers the null-conditional Invoke does
        /// nothing.
        /// </summary>
        public event Action<SNSType> OnSNSConnectionChecked;
        public event Action<SNSType> OnFacebookAvatarDownloaded;
        public event Action<SNSType> OnLoginFinished;

        [Ixtarex.Util.PreserveAttribute]
        public SocialManager()
        {
            // Passes the field delegates rather than new ones, so the objects native code points
            // to are the ones this instance keeps alive.
            ConstructNative(ConnectionCallbackDelegate, AvatarCallbackDelegate, LoginFinishedCallbackDelegate);
        }

        protected virtual void ConstructNative(ConnectionCallback connectionCallback, FacebookAvatarDownloadedCallback avatarCallback, LoginFinishedCallback loginFinishedCallback)
        {
            var ret = SocialManager_Construct(connectionCallback, avatarCallback, loginFinishedCallback);
            InitSelf(ret, true);
        }

        /// <summary>
        /// Prefixes the uid from GetUid with a per-network tag. Valid is true only for a non-null,
        /// non-blank uid, but the token is built either way. For Facebook, uid "123" gives (true,
        /// "facebook:123"), a null uid gives (false, "facebook:") because concatenating null adds
        /// nothing, and "  " gives (false, "facebook:  ").
        /// </summary>
        public (bool Valid, string Token) GetFederationCredential(SNSType type)
        {
            string uid = GetUid(type);
            bool isUidValid = uid != null && uid.Trim()?.Length > 0;

            switch (type)
            {
                case SNSType.Facebook:
                    uid = ("facebook:" + uid);
                    break;

                case SNSType.Google:
                    uid = ("googleplaygames:" + uid);
                    break;

                case SNSType.MicrosoftGraph:
                    uid = ("microsoftgraph:" + uid);
                    break;
                
                case SNSType.AppleSignIn:
                    uid = ("apple:" + uid);
                    break;

                // Unsupported and any value not listed above end up here.
                default:
                    uid = ("unknown:" + uid);
                    break;
            }
            return (isUidValid, uid);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_OnUpdate_private(IntPtr self);

        /// <summary>
        /// Protected wrapper; ISystem.OnUpdate calls it on every tick.
        /// </summary>
        protected void OnUpdate_private()
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_OnUpdate_private(_Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_Reset_private(IntPtr self);

        /// <summary>
        /// Protected wrapper behind the public Reset.
        /// </summary>
        protected void Reset_private()
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_Reset_private(_Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_SetSnsConfig_private(IntPtr self, IntPtr snsconfig);

        /// <summary>
        /// OnCreate calls this with the text of the config asset; the UTF-8 buffer is freed as soon
        /// as the native call returns.
        /// </summary>
        protected void SetSnsConfig_private(string snsconfig)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_snsconfig = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(snsconfig);
            SocialManager_SetSnsConfig_private(_Self, _MMInput_snsconfig);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_snsconfig);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_SetScreenCallbacks_private(IntPtr self, GLSocialLib_ScreenCallback screenBlockCallback, GLSocialLib_ScreenCallback screenUnblockCallback);

        /// <summary>
        /// Both delegates go straight to native code, so whoever passes them must keep them
        /// reachable for as long as native code may call them.
        /// </summary>
        protected void SetScreenCallbacks_private(GLSocialLib_ScreenCallback screenBlockCallback, GLSocialLib_ScreenCallback screenUnblockCallback)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_SetScreenCallbacks_private(_Self, screenBlockCallback, screenUnblockCallback);
        }

        void ISystem.OnCreate()
        {
            // Reads Config/snsconfig.json from the asset stream and hands the text to native code
            // when the system is created.
            string json = AssetStreamUtil.ParseJsonStringFromAssetStream(k_snsJsonFilename);
            SetSnsConfig_private(json);
        }

        /// <summary>
        /// U1 marshals the return as a one-byte bool instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SocialManager_IsSNSSupported(IntPtr self, SNSType snsType);

        public bool IsSNSSupported(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            var ret = SocialManager_IsSNSSupported(_Self, snsType);

            return ret;
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_Init(IntPtr self, SNSType snsType);

        public void Init(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_Init(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_Login(IntPtr self, SNSType snsType);

        public void Login(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_Login(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_Logout(IntPtr self, SNSType snsType);

        public void Logout(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_Logout(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SocialManager_IsLoginSNS(IntPtr self, SNSType snsType);

        public bool IsLoginSNS(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            var ret = SocialManager_IsLoginSNS(_Self, snsType);

            return ret;
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_OpenAchievementMenu(IntPtr self, SNSType snsType);

        public void OpenAchievementMenu(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_OpenAchievementMenu(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_GotAchievement(IntPtr self, SNSType snsType, IntPtr achievement);

        /// <summary>
        /// The achievement id crosses as a temporary UTF-8 buffer that is freed after the call.
        /// </summary>
        public void GotAchievement(SNSType snsType, string achievement)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_achievement = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(achievement);
            SocialManager_GotAchievement(_Self, snsType, _MMInput_achievement);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_achievement);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_ResetAchievements(IntPtr self, SNSType snsType);

        public void ResetAchievements(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_ResetAchievements(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_OpenLeaderboardMenu(IntPtr self, SNSType snsType);

        public void OpenLeaderboardMenu(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_OpenLeaderboardMenu(_Self, snsType);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_PostLeaderboardScore(IntPtr self, SNSType snsType, IntPtr leadeboardID, Int32 score);

        /// <summary>
        /// The leaderboard id is passed as a temporary UTF-8 buffer and the score as a 32-bit
        /// integer.
        /// </summary>
        public void PostLeaderboardScore(SNSType snsType, string leadeboardID, Int32 score)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_leadeboardID = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(leadeboardID);
            SocialManager_PostLeaderboardScore(_Self, snsType, _MMInput_leadeboardID, score);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_leadeboardID);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SocialManager_DownloadFacebookAvatar(IntPtr self);

        /// <summary>
        /// This only starts the download. Completion comes back through FacebookAvatarDownloaded,
        /// which saves the image and raises OnFacebookAvatarDownloaded.
        /// </summary>
        public void DownloadFacebookAvatar()
        {
            var _Self = (this as INativeReference).Self;

            SocialManager_DownloadFacebookAvatar(_Self);
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool SocialManager_SaveAvatar(IntPtr self, IntPtr path);

        /// <summary>
        /// Asks native code to write the downloaded avatar to path; FacebookAvatarDownloaded uses
        /// the returned flag to decide whether to raise its event.
        /// </summary>
        public bool SaveAvatar(string path)
        {
            var _Self = (this as INativeReference).Self;

            var _MMInput_path = UTF8StringMarshaler.GetInstance().MarshalManagedToNative(path);
            var ret = SocialManager_SaveAvatar(_Self, _MMInput_path);
            UTF8StringMarshaler.GetInstance().CleanUpNativeData(_MMInput_path);

            return ret;
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SocialManager_GetSecret(IntPtr self, SNSType snsType);

        /// <summary>
        /// Native code returns a UTF-8 string pointer that is converted to a managed string; the
        /// pointer is not freed here.
        /// </summary>
        public string GetSecret(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            var _Inst = SocialManager_GetSecret(_Self, snsType);
            var ret = (string)UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(_Inst);

            return ret;
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SocialManager_GetName(IntPtr self, SNSType snsType);

        public string GetName(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            var _Inst = SocialManager_GetName(_Self, snsType);
            var ret = (string)UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(_Inst);

            return ret;
        }

        [DllImport("NativeCaptainPlanet", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SocialManager_GetUid(IntPtr self, SNSType snsType);

        /// <summary>
        /// GetFederationCredential treats a null or blank result as an invalid credential.
        /// </summary>
        public string GetUid(SNSType snsType)
        {
            var _Self = (this as INativeReference).Self;

            var _Inst = SocialManager_GetUid(_Self, snsType);
            var ret = (string)UTF8StringMarshaler.GetInstance().MarshalNativeToManaged(_Inst);

            return ret;
        }

        public string FacebookAvatarCachePath
        {
            get
            {
                // FacebookAvatarDownloaded saves to this same path, so handlers of
                // OnFacebookAvatarDownloaded can read the image from here.
                return Path.Combine(GlfStream.CachePath, "facebook_avatar.jpg");
            }
        }

        /// <summary>
        /// dt is not used; each tick simply forwards to the native update.
        /// </summary>
        void ISystem.OnUpdate(double dt)
        {
            OnUpdate_private();
        }

        /// <summary>
        /// Empty; the native object is released only through Dispose.
        /// </summary>
        void ISystem.OnDestroy()
        {
        }

        private const string k_snsJsonFilename = "Config/snsconfig.json";

        /// <summary>
        /// Forwards to the native reset; no managed state is cleared here.
        /// </summary>
        public void Reset()
        {
            Reset_private();
        }

        /// <summary>
        /// Static because native code calls it without an instance. It looks up the registered
        /// SocialManager through GameApplication and raises that instance's event, and the
        /// attribute marks it as a native-callable method for ahead-of-time compilation.
        /// </summary>
        [MonoTouch.MonoPInvokeCallback(typeof(ConnectionCallback))]
        private static void ConnectionCheckedCallback(SNSType type)
        {
            GameApplication.Instance.GetSystem<SocialManager>().OnSNSConnectionChecked?.Invoke(type);
        }

        [MonoTouch.MonoPInvokeCallback(typeof(FacebookAvatarDownloadedCallback))]
        private static void FacebookAvatarDownloaded(SNSType type)
        {
            // A static callback has no this, so the save runs on whichever SocialManager
            // GameApplication has registered.
            SocialManager socialManager = GameApplication.Instance.GetSystem<SocialManager>();
            
            bool result = socialManager.SaveAvatar(socialManager.FacebookAvatarCachePath);

            // Subscribers are told only after a successful write, so a handler can load
            // FacebookAvatarCachePath directly.
            if (result)
            {
                socialManager.OnFacebookAvatarDownloaded?.Invoke(type);
            }
        }

        [MonoTouch.MonoPInvokeCallback(typeof(LoginFinishedCallback))]
        private static void LoginFinished(SNSType type)
        {
            // Same lookup as the other callbacks; with no subscribers nothing happens.
            GameApplication.Instance.GetSystem<SocialManager>().OnLoginFinished?.Invoke(type);
        }
    }

}
