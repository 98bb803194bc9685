/*
 * Wraps a native short dynamic-link result and exposes its preview link, short link and warnings
 * as managed values. Each getter reads the handle through INativeReference.Self, calls the native
 * getter and converts the returned UTF-8 text with the shared marshaler; the Uri properties wrap
 * those strings. Dispose raises Disposing, destroys the owned native object and zeroes the handle,
 * after which every getter throws ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class ShortDynamicLink : System.IDisposable, INativeReference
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
        private bool disposed = false;
        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_Destruct", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ShortDynamicLink_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_Construct", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ShortDynamicLink_Construct(IntPtr nativeShortDynamicLink);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_GetNativeInstance", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ShortDynamicLink_GetNativeInstance(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_GetPreviewLinkString", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ShortDynamicLink_GetPreviewLinkString(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_GetShortLinkString", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ShortDynamicLink_GetShortLinkString(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", EntryPoint = "ShortDynamicLink_GetWarnings", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr ShortDynamicLink_GetWarnings(IntPtr self);

        /// <summary>
        /// Constructor for C# INTERNAL USE
        /// </summary>
        /// <param name="nativeShortDynamicLink">Pointer to native object</param>
        public ShortDynamicLink(IntPtr nativeShortDynamicLink)
        {
            // ConstructNative is virtual, so an override runs here before any derived constructor
            // body.
            ConstructNative(nativeShortDynamicLink);
        }

        /// <summary>
        /// Each read of this property crosses to native code twice, once for the null test and once
        /// for the Uri. Null text gives a null Uri, and unparseable text throws UriFormatException.
        /// </summary>
        public System.Uri PreviewLink { get { return GetPreviewLinkString() == null ? null : new System.Uri(GetPreviewLinkString()); } }

        public System.Uri ShortLink { get { return GetShortLinkString() == null ? null : new System.Uri(GetShortLinkString()); } }

        /// <summary>
        /// Warnings stays a plain string and is read afresh from native code on each access.
        /// </summary>
        public string Warnings { get { return GetWarnings(); } }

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
                ShortDynamicLink_Destruct(self);
                // Cleared so that a second CloseHandle does nothing and Self throws.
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

        ~ShortDynamicLink()
        {
            // Only writes a warning; the native object is destroyed only through Dispose.
            Console.WriteLine("WARNING: Object of type " + "ShortDynamicLink" + " was not disposed");
        }

        /// <summary>
        /// Creates the native object
        /// </summary>
        /// <param name="nativeShortDynamicLink">native object pointer</param>
	    protected virtual void ConstructNative(IntPtr nativeShortDynamicLink)
        {
		   InitSelf(ShortDynamicLink_Construct(nativeShortDynamicLink));
        }

        public string GetPreviewLinkString()
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetPreviewLinkString(__ptrCSharp_self__));
        }

        public string GetShortLinkString()
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetShortLinkString(__ptrCSharp_self__));
        }

        public string GetWarnings()
        {
            IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
            // Each call reads the current native value; nothing is cached on the managed side.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged(ShortDynamicLink_GetWarnings(__ptrCSharp_self__));
        }

        public IntPtr NativeInstance
        {
            get
            {
                IntPtr __ptrCSharp_self__ = (this as Ixtarex.Engine.INativeReference).Self;
                // Goes through Self, so it throws after disposal just like the string getters.
                return ShortDynamicLink_GetNativeInstance(__ptrCSharp_self__);
            }
        }
    }
}
