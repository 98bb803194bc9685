/*
 * Wraps a native dynamic-link object in a C# class. The constructor asks the native library to
 * build a handle from a given native pointer, and every getter reads through that handle. The
 * handle lives in self and is reached through INativeReference.Self, which throws once the handle
 * is zero. Dispose raises Disposing, destroys the native object when it is owned and zeroes the
 * handle. The finalizer only writes a warning, so the native object is released only through
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class DynamicLink : System.IDisposable, INativeReference
    {
        /// <summary>
        /// Native handle; it is zero before a successful construct and after CloseHandle.
        /// </summary>
        [TemplateIgnore(true)]
        private IntPtr self;
        /// <summary>
        /// When false, the native object is not owned here and CloseHandle skips the destruct call.
        /// </summary>
        private bool autoDestroy = true;
        /// <summary>
        /// Guards Dispose2 so that repeat calls do nothing.
        /// </summary>
        private bool disposed = false;
        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLink_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DynamicLink_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLink_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLink_Construct(IntPtr nativeDynamicLink);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLink_GetNativeInstance", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLink_GetNativeInstance(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "DynamicLink_GetUriString", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DynamicLink_GetUriString(IntPtr self);

        /// <summary>
        /// Constructor for C# INTERNAL USE
        /// </summary>
        /// <param name="nativeDynamicLink">Pointer to native object</param>
        public DynamicLink(IntPtr nativeDynamicLink)
        {
            ConstructNative(nativeDynamicLink);
        }

        /// <summary>
        /// Calls GetUriString twice, so the native side is read twice. Null text gives a null Uri,
        /// and text that System.Uri cannot parse makes the constructor throw UriFormatException.
        /// </summary>
        public System.Uri Uri { get { return GetUriString() == null ? null : new System.Uri(GetUriString()); } }

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get
            {
                // The handle is zero after disposal or after a zero construct result, so every
                // native call made through Self fails with ObjectDisposedException instead of
                // passing a null handle.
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
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        private void CloseHandle()
        {
            if (self != System.IntPtr.Zero && autoDestroy)
            {
                DynamicLink_Destruct(self);
                // Zeroing the handle makes later Self reads throw and keeps the destruct from
                // running twice.
                self = System.IntPtr.Zero;
            }
        }

        void System.IDisposable.Dispose()
        {
            Dispose2(true);
            // Suppressing finalization keeps the not-disposed warning from printing for a disposed
            // object.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            (this as System.IDisposable).Dispose();
        }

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

        ~DynamicLink()
        {
            Console.WriteLine("WARNING: Object of type " + "DynamicLink" + " was not disposed");
        }

        /// <summary>
        /// Creates the native object
        /// </summary>
        /// <param name="nativeDynamicLink">native object pointer</param>
	    protected virtual void ConstructNative(IntPtr nativeDynamicLink)
        {
		   InitSelf(DynamicLink_Construct(nativeDynamicLink));
        }

        public string GetUriString()
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(DynamicLink_GetUriString(__ptrCSharp_self__));
        }

        public IntPtr NativeInstance
        {
            get
            {
                IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
                return DynamicLink_GetNativeInstance(__ptrCSharp_self__);
            }
        }
    }
}
