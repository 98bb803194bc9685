/*
 * Owns a native dynamic-links object created from a FirebaseApp's native instance and releases it
 * on Dispose. OpenURLNative passes a URL string through as UTF-8 and returns the native boolean,
 * and NativeInstance exposes the underlying native pointer for other wrappers. Every call goes
 * through INativeReference.Self, which throws once the handle has been closed.
 */
using System;
using Ixtarex.Firebase.App;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Ixtarex.Templates;

namespace Ixtarex.Firebase.DynamicLinks
{
    public class FirebaseDynamicLinks : IDisposable, INativeReference
    {
        [TemplateIgnore(true)]
        private IntPtr self;
	    bool disposed;
	    
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern void FirebaseDynamicLinks_Destruct(IntPtr self);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseDynamicLinks_Construct(IntPtr nativeFirebaseApp);

        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr FirebaseDynamicLinks_GetNativeInstance(IntPtr self);

        /// <summary>
        /// U1 marshals the native return value as a single byte.
        /// </summary>
        [DllImport("NativeFirebaseDynamicLinks", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool FirebaseDynamicLinks_OpenURLNative(IntPtr self, IntPtr urlString);

		bool autoDestroy = true;

        /// <summary>
        /// The app's NativeInstance is read immediately, so a null app throws
        /// NullReferenceException here.
        /// </summary>
        public FirebaseDynamicLinks(FirebaseApp firebaseApp)
        {
            ConstructNative(firebaseApp.NativeInstance);
        }

        #region INativeReference

        [TemplateIgnore(true)]
        IntPtr INativeReference.Self
        {
            get { if (self == IntPtr.Zero) throw new ObjectDisposedException("Object " + GetType().Name + " is disposed."); return self; }
        }

        protected event Action Disposing;

        /// <summary>
        /// With autoDestroy false this wrapper never destructs the native object, and no finalizer
        /// warning is printed.
        /// </summary>
        protected void InitSelf(IntPtr _self, bool autoDestroy = true)
        {
            self = _self;

            this.autoDestroy = autoDestroy;
            if (!autoDestroy)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Zeroing self marks the wrapper closed for Self and makes a second call do nothing.
        /// </summary>
        void CloseHandle()
        {
			if (self != IntPtr.Zero && autoDestroy)
            {
                FirebaseDynamicLinks_Destruct(self);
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
        /// Disposing handlers run before the native destruct; later calls return at once.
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

        /// <summary>
        /// Only prints a warning; the native object is not released from here.
        /// </summary>
        ~FirebaseDynamicLinks()
        {
            Console.WriteLine("WARNING: Object of type FirebaseDynamicLinks was not disposed");
        }
        #endregion


        protected virtual void ConstructNative(IntPtr nativeFirebaseApp)
        {
            InitSelf(FirebaseDynamicLinks_Construct(nativeFirebaseApp));
        }

        /// <summary>
        /// The UTF-8 copy is freed right after the call, so native code sees it only while the call
        /// lasts.
        /// </summary>
        public bool OpenURLNative(string urlString)
        {
            var urlString2 = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(urlString);
            var returnedValue = FirebaseDynamicLinks_OpenURLNative(((INativeReference)this).Self, urlString2);
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(urlString2);
            return returnedValue;
        }

        
        /// <summary>
        /// Fetched from native code on each read rather than cached.
        /// </summary>
        public IntPtr NativeInstance { get { return FirebaseDynamicLinks_GetNativeInstance(((INativeReference)this).Self); } }
    }
}
