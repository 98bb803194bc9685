/*
 * Holds one native object created by PendingDynamicLinksLock_Construct, which takes no arguments,
 * and destroys it when Dispose is called. The class makes no other native calls, so its effect
 * lies entirely in the native object's lifetime between construction and Dispose. A missed Dispose
 * only prints a warning from the finalizer and leaves the native object alive.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class PendingDynamicLinksLock : IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self;
        bool disposed;

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void PendingDynamicLinksLock_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PendingDynamicLinksLock_Construct();

        bool autoDestroy = true;

        /// <summary>
        /// The native object exists as soon as the constructor returns.
        /// </summary>
        public PendingDynamicLinksLock()
        {
            ConstructNative();
        }

        #region INativeReference

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            // Throws ObjectDisposedException once CloseHandle has zeroed the handle.
            get { if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; }
        }

        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false the native object is never destructed here, and the finalizer
        /// warning is suppressed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroing self after destruct makes a repeat call a no-op.
        /// </summary>
        void CloseHandle()
        {
			if (self != IntPtr.Zero && autoDestroy)
            {
                PendingDynamicLinksLock_Destruct(self);
                self = IntPtr.Zero;
            }
		}

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Disposing handlers run first, then the native object is destroyed; the flag makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    var disposing2 = Disposing; if (disposing2 != null) disposing2();
                }

                CloseHandle();

                disposed = true;
            }
        }

        ~PendingDynamicLinksLock()
        {
            Console.WriteLine("WARNING: Object of type PendingDynamicLinksLock was not disposed");
        }
        #endregion


        /// <summary>
        /// Called from the constructor; an override that skips InitSelf leaves the handle at zero,
        /// so Self would throw.
        /// </summary>
        protected virtual void ConstructNative()
        {
            InitSelf(PendingDynamicLinksLock_Construct());
        }
    }
}
