/*
 * Wraps a native iOS parameters builder and pairs it with a managed DynamicLinkiOSParameters
 * object. Callers fill Parameters, and applyParameters forwards each non-null value to its setter.
 * Each setter marshals a string to native UTF-8, calls the native setter and frees the buffer.
 * BuildNative then passes this builder's handle together with a native dynamic-link builder
 * pointer to the native library. The handle in self is reached only through INativeReference.Self,
 * which throws once it is zero; Dispose raises Disposing and destroys the native object when it is
 * owned.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLinkiOSParametersBuilder : IDynamicLinkParametersBuilder<DynamicLinkiOSParameters>, System.IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle; it is zero before a successful construct and after CloseHandle.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// Ownership flag set by InitSelf; false skips the destruct call in CloseHandle and the
        /// finalizer warning.
        /// </summary>
        private bool autoDestroy = true;
        /// <summary>
        /// Set once Dispose2 runs, so later Dispose calls do nothing.
        /// </summary>
        private bool disposed = false;
        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLinkiOSParametersBuilder_Construct(IntPtr nativeiOSParameters);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_BuildNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_BuildNative(IntPtr self, IntPtr nativeDynamicLinkBuilder);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetAppStoreId", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetAppStoreId(IntPtr self, IntPtr appStoreId);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetCustomScheme", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetCustomScheme(IntPtr self, IntPtr customScheme);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetFallbackUrl", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetFallbackUrl(IntPtr self, IntPtr fallbackUrl);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetIPadBundleId", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetIPadBundleId(IntPtr self, IntPtr bundleId);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetIPadFallbackUrl", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetIPadFallbackUrl(IntPtr self, IntPtr fallbackUrl);

        /// <summary>
        /// Unlike the Android builder, the minimum version crosses as a string pointer, not an int.
        /// </summary>
        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLinkiOSParametersBuilder_SetMinimumVersion", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLinkiOSParametersBuilder_SetMinimumVersion(IntPtr self, IntPtr minimumVersion);

        /// <summary>
        /// Managed staging values. Within this class only applyParameters reads them, so edits
        /// reach the native builder only when it runs.
        /// </summary>
        public DynamicLinkiOSParameters Parameters { get; private set; } = new DynamicLinkiOSParameters();

        /// <summary>
        /// Constructor for C# INTERNAL USE
        /// </summary>
        /// <param name="nativeIOSBuilder">Pointer to native object</param>
        public DynamicLinkiOSParametersBuilder(IntPtr nativeIOSBuilder)
        {
            // ConstructNative is virtual, so an override runs here before any derived constructor
            // body.
            ConstructNative(nativeIOSBuilder);
        }

        /// <summary>
        /// Forwards each set field in a fixed order: app store id, custom scheme, fallback URL,
        /// iPad bundle id, iPad fallback URL, then minimum version. Null fields are skipped and
        /// leave the native value as it was. An empty string is not null, so it is still sent.
        /// </summary>
        public void applyParameters()
        {
            if (Parameters.AppStoreId != null)
                SetAppStoreId(Parameters.AppStoreId);
            if (Parameters.CustomScheme != null)
                SetCustomScheme(Parameters.CustomScheme);
            if (Parameters.FallbackUrl != null)
                SetFallbackUrl(Parameters.FallbackUrl.AbsoluteUri);
            if (Parameters.IPadBundleId != null)
                SetIPadBundleId(Parameters.IPadBundleId);
            if (Parameters.IPadFallbackUrl != null)
                SetIPadFallbackUrl(Parameters.IPadFallbackUrl.AbsoluteUri);
            if (Parameters.MinimumVersion != null)
                SetMinimumVersion(Parameters.MinimumVersion);
        }

        /// <summary>
        /// Does not call applyParameters itself, so values in Parameters reach the native builder
        /// only if applyParameters ran earlier.
        /// </summary>
        public void BuildNative(IntPtr nativeDynamicLinkBuilder)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            DynamicLinkiOSParametersBuilder_BuildNative(__ptrCSharp_self__, nativeDynamicLinkBuilder);
        }

        public void SetAppStoreId(string appStoreId)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            // The native copy of the string is freed right after the call, so it is valid only
            // while the native setter runs.
            IntPtr CPP_appStoreId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(appStoreId);
            DynamicLinkiOSParametersBuilder_SetAppStoreId(__ptrCSharp_self__, CPP_appStoreId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_appStoreId);
        }

        public void SetCustomScheme(string customScheme)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            IntPtr CPP_customScheme = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(customScheme);
            DynamicLinkiOSParametersBuilder_SetCustomScheme(__ptrCSharp_self__, CPP_customScheme);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_customScheme);
        }

        public void SetFallbackUrl(string fallbackUrl)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            // Uses the same marshal, call and free sequence as SetAppStoreId, so the native side
            // must copy the text if it needs to keep it.
            IntPtr CPP_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
            DynamicLinkiOSParametersBuilder_SetFallbackUrl(__ptrCSharp_self__, CPP_fallbackUrl);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_fallbackUrl);
        }

        public void SetIPadBundleId(string bundleId)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            IntPtr CPP_bundleId = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(bundleId);
            DynamicLinkiOSParametersBuilder_SetIPadBundleId(__ptrCSharp_self__, CPP_bundleId);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_bundleId);
        }

        public void SetIPadFallbackUrl(string fallbackUrl)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            IntPtr CPP_fallbackUrl = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(fallbackUrl);
            DynamicLinkiOSParametersBuilder_SetIPadFallbackUrl(__ptrCSharp_self__, CPP_fallbackUrl);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_fallbackUrl);
        }

        public void SetMinimumVersion(string minimumVersion)
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            // A null minimumVersion is handed to the marshaler as it is; applyParameters never
            // passes null.
            IntPtr CPP_minimumVersion = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(minimumVersion);
            DynamicLinkiOSParametersBuilder_SetMinimumVersion(__ptrCSharp_self__, CPP_minimumVersion);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(CPP_minimumVersion);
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
            // Both conditions are needed: a zero handle is already gone, and an unowned handle is
            // not this object's to destroy.
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                DynamicLinkiOSParametersBuilder_Destruct(self);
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
        /// disposing is true only when called from Dispose. Disposing handlers then run before
        /// CloseHandle, while Self still works, and the disposed flag makes repeat calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Copying the delegate first means a handler removed on another thread cannot
                    // leave d null between the check and the call.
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

        ~DynamicLinkiOSParametersBuilder()
        {
            // Only writes a warning; the native object is destroyed only through Dispose.
            Console.WriteLine("WARNING: Object of type " + "DynamicLinkiOSParametersBuilder" + " was not disposed");
        }

        /// <summary>
        /// Creates the native object
        /// </summary>
        /// <param name="nativeiOSParameters">native object pointer</param>
	    protected virtual void ConstructNative(IntPtr nativeiOSParameters)
        {
		   // The native construct result becomes the owned handle. A zero result leaves the object
		   // unusable, because Self then throws.
		   InitSelf(DynamicLinkiOSParametersBuilder_Construct(nativeiOSParameters));
        }
    }
}
