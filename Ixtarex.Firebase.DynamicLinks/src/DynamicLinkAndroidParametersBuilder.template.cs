/*
 * Wraps a native Android parameters builder and pairs it with a managed
 * DynamicLinkAndroidParameters object. Callers fill Parameters, and applyParameters copies each
 * set value into the native builder through the setters. BuildNative then hands this builder's
 * handle and a native dynamic-link builder pointer to the native library. Every native call goes
 * through INativeReference.Self, which throws after disposal; Dispose raises Disposing and
 * destroys the owned native object.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkAndroidParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkAndroidParameters>, System.IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// False means the handle is borrowed, and CloseHandle then leaves the native object alive.
        /// </summary>
        private bool autoDestroy = true;
        private bool disposed = false;
        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkAndroidParametersBuilder_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkAndroidParametersBuilder_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLinkAndroidParametersBuilder_Construct(IntPtr nativeAndroidParameters);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkAndroidParametersBuilder_BuildNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkAndroidParametersBuilder_SetFallbackUrl", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_SetFallbackUrl(IntPtr self, IntPtr fallbackUrl);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkAndroidParametersBuilder_SetMinimumVersion", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkAndroidParametersBuilder_SetMinimumVersion(IntPtr self, int minimumVersion);

        /// <summary>
        /// Managed staging values. Within this class only applyParameters reads them, so edits
        /// reach the native builder only when it runs.
        /// </summary>
        public DynamicLinkAndroidParameters Parameters { get; private set; } = new DynamicLinkAndroidParameters();

        /// <summary>
        /// Constructor for C# INTERNAL USE
        /// </summary>
        /// <param name="nativeAndroidBuilder">Pointer to native object</param>
        public DynamicLinkAndroidParametersBuilder(IntPtr nativeAndroidBuilder)
        {
            // ConstructNative is virtual, so an override runs here before any derived constructor
            // body.
            ConstructNative(nativeAndroidBuilder);
        }

        /// <summary>
        /// Pushes only values that are set: a null FallbackUrl or MinimumVersion is skipped, and
        /// the native builder keeps whatever it held. FallbackUrl is sent as its AbsoluteUri
        /// string, and a MinimumVersion of 12 becomes SetMinimumVersion(12).
        /// </summary>
        public void applyParameters()
        {
            if (Parameters.FallbackUrl != null)
                SetFallbackUrl(Parameters.FallbackUrl.AbsoluteUri);
            if (Parameters.MinimumVersion != null)
                SetMinimumVersion((Int32)Parameters.MinimumVersion);
        }

        /// <summary>
        /// Passes this builder's native handle along with the caller's native dynamic-link builder
        /// pointer; that pointer is not checked here.
        /// </summary>
        public void BuildNative(IntPtr nativeDynamicLinkBuilder)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            DynamicLinkAndroidParametersBuilder_BuildNative(__ptrCSharp_self__, nativeDynamicLinkBuilder);
        }

        public void SetFallbackUrl(string fallbackUrl)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            // The native copy of the string is freed right after the call, so it is valid only
            // while the native setter runs.
            IntPtr CPP_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
            DynamicLinkAndroidParametersBuilder_SetFallbackUrl(__ptrCSharp_self__, CPP_fallbackUrl);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_fallbackUrl);
        }

        public void SetMinimumVersion(int minimumVersion)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            DynamicLinkAndroidParametersBuilder_SetMinimumVersion(__ptrCSharp_self__, minimumVersion);
        }


        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // A zero handle, whether after disposal or after a zero construct result, throws
                // instead of reaching the native side.
                if (self == System.IntPtr.Zero)
                    throw new System.ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                return self;
            }
        }

        protected event System.Action Disposing;

        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;
            this.autoDestroy = autoDestroy;
            // No finalizer warning is needed for a handle this object does not own.
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                DynamicLinkAndroidParametersBuilder_Destruct(self);
                // Cleared so that a second CloseHandle does nothing and Self throws.
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as System.IDisposable).Dispose();
        }

        /// <summary>
        /// Handlers run only on an explicit Dispose (disposing true) and before the native object
        /// is destroyed, so they can still use Self.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    System.Action d = Disposing;
                    if (d != null)
                    {
                        d();
                    }
                }
                CloseHandle();
                disposed = true;
            }
        }

        ~DynamicLinkAndroidParametersBuilder()
        {
            // Only writes a warning; the native object is destroyed only through Dispose.
            Console.WriteLine("WARNING: Object of type " + "DynamicLinkAndroidParametersBuilder" + " was not disposed");
        }

        /// <summary>
        /// Creates the native object
        /// </summary>
        /// <param name="nativeAndroidParameters">native object pointer</param>
	    protected virtual void ConstructNative(IntPtr nativeAndroidParameters)
        {
		   InitSelf(DynamicLinkAndroidParametersBuilder_Construct(nativeAndroidParameters));
        }
    }
}
