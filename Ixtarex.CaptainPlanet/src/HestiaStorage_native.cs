/*
 * Owns the native encrypted-storage instance behind HestiaStorage and wraps its exported
 * functions. ConstructNative, called by the HestiaStorage constructor, creates the instance and
 * takes ownership of it. Each wrapper reads the pointer through Self, marshals its string
 * arguments to UTF-8 buffers, calls the Cdecl export and frees the buffers. Dispose destroys the
 * instance once. After that Self throws, so any later load or save fails before it reaches native
 * code.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
namespace Ixtarex.CaptainPlanet
{
#pragma warning disable 1591
    /// <summary>
    /// Class HestiaStorage.
    /// Native wrapper for the encrypted storage.
    /// </summary>
    internal partial class HestiaStorage : IDisposable, INativeReference
    {
        #region dll import
        /// <summary>
        /// Releases the instance created by HestiaStorage_Construct. It is reached only through
        /// CloseHandle.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "HestiaStorage_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void HestiaStorage_Destruct(System.IntPtr self);
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "HestiaStorage_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr HestiaStorage_Construct();
        #endregion
        #region native reference
        [Ixtarex.Templates.TemplateIgnore(true)]
        private System.IntPtr self;
        /// <summary>
        /// Guards Dispose2 so the native destruct runs at most once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// True for the instance from ConstructNative. False marks a borrowed pointer that is never
        /// destroyed here.
        /// </summary>
        private bool autoDestroy = true;

        [Ixtarex.Templates.TemplateIgnore(true)]
        System.IntPtr INativeReference.Self
        {
            get
            {
                // Every wrapper reads the pointer here, so a disposed storage throws
                // ObjectDisposedException instead of calling native code with zero.
                if (self == System.IntPtr.Zero)
                {
                    throw new ObjectDisposedException("Object " + GetType().Name + " is disposed.");
                }
                return self;
            }
        }

        /// <summary>
        /// Raised only on explicit Dispose, before the handle is closed.
        /// </summary>
        protected event Action Disposing;

        protected void InitSelf(System.IntPtr _self, bool autoDestroy = true)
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
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                HestiaStorage_Destruct(self);
                // Zeroed so that a repeated close cannot destruct twice.
                self = System.IntPtr.Zero;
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

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Disposing?.Invoke();
                }
                CloseHandle();
                disposed = true;
            }
        }

        ~HestiaStorage()
        {
            // Only logs a warning. The native instance is released only by Dispose.
            Console.WriteLine("WARNING: Object of type HestiaStorage was not disposed");
        }

        /// <summary>
        /// Virtual so a subclass can supply its own native pointer. The base version creates a new
        /// instance and owns it.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(HestiaStorage_Construct(), true);
        }
        #endregion
        #region methods
        /// <summary>
        /// Native wrapper for HestiaStorage_LoadDecryptedData_private.
        /// </summary>
        /// <param name="filename">Argument to marshal and pass to native</param>
        /// <param name="fallbackOnFail">Argument to pass to native</param>
        protected System.IntPtr LoadDecryptedData_private(System.String filename, [MarshalAs(UnmanagedType.U1)] System.Boolean fallbackOnFail)
        {
            // Declare Local variables
            System.IntPtr ret_marshalled;
            // Marshal variables
            var self_marshalled = ((Ixtarex.Engine.INativeReference)this).Self;
            var filename_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
            // Passed as a one-byte boolean, matching the U1 marshalling on the export.
            var fallbackOnFail_marshalled = fallbackOnFail;
            // Call native method
            ret_marshalled = HestiaStorage_LoadDecryptedData_private(self_marshalled, filename_marshalled, fallbackOnFail_marshalled);
            // Release garbage
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(filename_marshalled);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// The returned pointer is a native string owned by the caller. Init converts it with
        /// MoreMarshal and destroys it, and an empty result from the backup file makes Init fall
        /// back to the preconfig file.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "HestiaStorage_LoadDecryptedData_private", CallingConvention = CallingConvention.Cdecl)]
        private static extern System.IntPtr HestiaStorage_LoadDecryptedData_private(System.IntPtr self, System.IntPtr filename, [MarshalAs(UnmanagedType.U1)] System.Boolean fallbackOnFail);
        /// <summary>
        /// Native wrapper for HestiaStorage_EncryptAndSaveData_private.
        /// </summary>
        /// <param name="filename">Argument to marshal and pass to native</param>
        /// <param name="jsonStr">Argument to marshal and pass to native</param>
        protected System.Boolean EncryptAndSaveData_private(System.String filename, System.String jsonStr)
        {
            // Declare Local variables
            System.Boolean ret_marshalled;
            // Marshal variables
            var self_marshalled = ((Ixtarex.Engine.INativeReference)this).Self;
            var filename_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(filename);
            // The JSON text gets its own UTF-8 buffer, which is freed together with the file name
            // after the call.
            var jsonStr_marshalled = Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(jsonStr);
            // Call native method
            ret_marshalled = HestiaStorage_EncryptAndSaveData_private(self_marshalled, filename_marshalled, jsonStr_marshalled);
            // Release garbage
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(filename_marshalled);
            Ixtarex.Engine.UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(jsonStr_marshalled);
            // Return the native result
            return ret_marshalled;
        }
        /// <summary>
        /// The success flag comes back as one byte. SaveStash clears Stash only when this flag is
        /// true.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "External method uses non-standard name")]
        [DllImport("NativeCaptainPlanet", EntryPoint = "HestiaStorage_EncryptAndSaveData_private", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern System.Boolean HestiaStorage_EncryptAndSaveData_private(System.IntPtr self, System.IntPtr filename, System.IntPtr jsonStr);
        #endregion
    }
#pragma warning restore 1591
}
