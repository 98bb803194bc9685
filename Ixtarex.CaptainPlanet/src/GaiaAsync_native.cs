/*
 * Holds the native side of GaiaAsync: ownership of an optional native instance pointer, plus
 * static wrappers around exported NativeCaptainPlanet functions. Each wrapper converts its string
 * arguments to UTF-8 native buffers, calls the Cdecl export, frees the buffers and returns the raw
 * result. The request wrappers take a GaiaRequest's GCHandle pointer and return an Int32 status
 * that GaiaAsync tests against zero. GetIrisBaseFolder_private returns a native string that its
 * caller must convert and destroy. Dispose releases the instance pointer once through
 * GaiaAsync_Destruct, and only when this object owns it.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
namespace Ixtarex.CaptainPlanet
{
#pragma warning disable 1591
    /// <summary>
    /// Class GaiaAsync.
    /// Native wrapper for the asynchronous online requests.
    /// </summary>
    public partial class GaiaAsync : IDisposable, INativeReference
    {
        #region dll import
        /// <summary>
        /// Releases the native instance. It is called only from CloseHandle.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GaiaAsync_Destruct(System.IntPtr self);
        #endregion
        #region native reference
        /// <summary>
        /// Native instance pointer. Zero means that none is held or that it has already been
        /// released.
        /// </summary>
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        /// <summary>
        /// Set by the first Dispose2, so any later call does nothing.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// When false the pointer is borrowed: CloseHandle leaves it alone and the finalizer is
        /// suppressed.
        /// </summary>
        private bool autoDestroy = true;

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // Reading the handle after release fails here, instead of passing a zero pointer
                // to native code.
                if (self == System.IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised only on explicit disposal, before the handle is closed.
        /// </summary>
        protected event Action Disposing;

        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
        {
            // The previous pointer is overwritten without being destroyed, so this is meant to be
            // called once, before any handle is held.
            self = _self;
            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
            {
                GC.SuppressFinalize(this);
            }
        }

        private void CloseHandle()
        {
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                GaiaAsync_Destruct(self);
                // Zeroing the field prevents a second destruct and makes Self throw from then on.
                self = System.IntPtr.Zero;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose2(true);
            // Finalization is skipped once resources have been released explicitly.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Public entry point that routes through the explicit interface implementation, so both
        /// disposal paths share Dispose2.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                // The handle is closed whether or not disposing is true. In this class only
                // Dispose reaches this method, because the finalizer does not call it.
                CloseHandle();
                disposed = true;
            }
        }

        ~GaiaAsync()
        {
            // Only logs a warning. The native handle is not released from here, so callers must
            // call Dispose to free an owned instance.
            Console.WriteLine("WARNING: Object of type GaiaAsync was not disposed");
        }
        #endregion
        #region methods
        /// <summary>
        /// Native wrapper for GaiaAsync_GetBanMessage_private.
        /// </summary>
        /// <param name="requestHandle">Handle of the pending request</param>
        /// <param name="errorResponse">Argument to marshal and pass to native</param>
        protected static System.Int32 GetBanMessage_private(System.IntPtr requestHandle, System.String errorResponse)
        {
            // Declare Local variables
            System.Int32 ret_marshalled;
            // Marshal variables
            var errorResponse_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(errorResponse);
            // Call native method
            ret_marshalled = GaiaAsync_GetBanMessage_private(requestHandle, errorResponse_marshalled);
            // Release garbage
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(errorResponse_marshalled);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// GetBanMessage_private frees the UTF-8 copy of errorResponse as soon as this export
        /// returns, so that pointer is valid only for the duration of the call.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_GetBanMessage_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 GaiaAsync_GetBanMessage_private(System.IntPtr requestHandle, System.IntPtr errorResponse);
        /// <summary>
        /// Native wrapper for GaiaAsync_GetCredentialList_private.
        /// </summary>
        /// <param name="requestHandle">Handle of the pending request</param>
        protected static System.Int32 GetCredentialList_private(System.IntPtr requestHandle)
        {
            // Declare Local variables
            System.Int32 ret_marshalled;
            // Call native method
            ret_marshalled = GaiaAsync_GetCredentialList_private(requestHandle);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// Takes only the request handle. The returned Int32 is the status that GaiaAsync tests
        /// against zero.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_GetCredentialList_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 GaiaAsync_GetCredentialList_private(System.IntPtr requestHandle);
        /// <summary>
        /// Native wrapper for GaiaAsync_GetSeshatProfile_private.
        /// </summary>
        /// <param name="requestHandle">Handle of the pending request</param>
        protected static System.Int32 GetSeshatProfile_private(System.IntPtr requestHandle)
        {
            // Declare Local variables
            System.Int32 ret_marshalled;
            // Call native method
            ret_marshalled = GaiaAsync_GetSeshatProfile_private(requestHandle);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// Same contract as the credential list export: request handle in, status code out.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_GetSeshatProfile_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 GaiaAsync_GetSeshatProfile_private(System.IntPtr requestHandle);
        /// <summary>
        /// Native wrapper for GaiaAsync_GetAndSaveAsset_private.
        /// </summary>
        /// <param name="requestHandle">Handle of the pending request</param>
        /// <param name="assetName">Argument to marshal and pass to native</param>
        /// <param name="folderStructure">Argument to marshal and pass to native</param>
        protected static System.Int32 GetAndSaveAsset_private(System.IntPtr requestHandle, System.String assetName, System.String folderStructure)
        {
            // Declare Local variables
            System.Int32 ret_marshalled;
            // Marshal variables
            var assetName_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(assetName);
            // Each string gets its own native buffer, and both buffers are released after the call
            // returns.
            var folderStructure_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(folderStructure);
            // Call native method
            ret_marshalled = GaiaAsync_GetAndSaveAsset_private(requestHandle, assetName_marshalled, folderStructure_marshalled);
            // Release garbage
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(assetName_marshalled);
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(folderStructure_marshalled);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// Both string pointers are valid only during this call, because the wrapper frees them
        /// immediately afterwards.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_GetAndSaveAsset_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 GaiaAsync_GetAndSaveAsset_private(System.IntPtr requestHandle, System.IntPtr assetName, System.IntPtr folderStructure);
        /// <summary>
        /// Native wrapper for GaiaAsync_GetIrisBaseFolder_private.
        /// </summary>
        protected static System.IntPtr GetIrisBaseFolder_private()
        {
            // Declare Local variables
            System.IntPtr ret_marshalled;
            // Call native method
            ret_marshalled = GaiaAsync_GetIrisBaseFolder_private();
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// Returns a native string rather than a status. GetIrisAssetsPath converts it with
        /// MoreMarshal and then destroys it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_GetIrisBaseFolder_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr GaiaAsync_GetIrisBaseFolder_private();
        /// <summary>
        /// Native wrapper for GaiaAsync_RequestSecuredMessages_private.
        /// </summary>
        /// <param name="requestHandle">Handle of the pending request</param>
        protected static System.Int32 RequestSecuredMessages_private(System.IntPtr requestHandle)
        {
            // Declare Local variables
            System.Int32 ret_marshalled;
            // Call native method
            ret_marshalled = GaiaAsync_RequestSecuredMessages_private(requestHandle);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// Follows the same status contract as the other request exports: a nonzero result makes
        /// RequestSecuredMessages complete the request at once.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "GaiaAsync_RequestSecuredMessages_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.Int32 GaiaAsync_RequestSecuredMessages_private(System.IntPtr requestHandle);
        #endregion
    }
#pragma warning restore 1591
}
